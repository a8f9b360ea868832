/*
 * Shows one hero's 3D model in a menu window. Each LoadHero call takes a new load key and destroys
 * the current model, and the load callback destroys any model whose key is no longer current, so
 * only the latest request stays on screen. m_CurrentLoadKey is non-negative while a load is
 * pending, and Update zooms the loading spinner in or out from that.
 */
using System;
using TeamUtility.IO;
using UnityEngine;

public class HeroWindow : MonoBehaviour
{
    [SerializeField]
    private Transform m_HeroModelAnchor;
    [SerializeField]
    private GameObject m_LoadingSpinner;
    [SerializeField]
    private Camera m_HeroWindowCamera;

    private GameObject m_HeroObject;
    /// <summary>
    /// -1 means no load is pending.
    /// </summary>
    private int m_CurrentLoadKey = -1;
    private int m_NextLoadKey = 0;


    public virtual void LoadHero(GSCharacter character)
    {
        Debug.Log("[HERO WINDOW TEST] loading character: " + character.name + " id: " + character.id);

        m_CurrentLoadKey = m_NextLoadKey++;

        if (m_HeroObject != null)
        {
            Destroy(m_HeroObject);
        }

        // Copied into a local so the callback keeps this request's key, e.g. after loads with keys
        // 0 and 1, the model for key 0 sees 0 != 1 and is destroyed.
        int loadKey = m_CurrentLoadKey;
        Action<GameObject> OnHeroInstantiatedCallback = delegate (GameObject heroObject)
        {
            OnHeroInstantiated(heroObject, loadKey);
        };
        MenuModelLoader.Load3DModel(character.classID, m_HeroModelAnchor, Vector3.zero, Quaternion.Euler(0, 150, 0), 2.0f, m_HeroWindowCamera, gameObject, OnHeroInstantiatedCallback, true);
    }

    private void OnHeroInstantiated(GameObject heroObject, int loadKey)
    {
        if (loadKey != m_CurrentLoadKey)
        {
            if (heroObject != null)
            {
                Destroy(heroObject);
            }
            return;
        }

        // Marks the load finished so Update hides the spinner.
        m_CurrentLoadKey = -1;

        m_HeroObject = heroObject;
        m_HeroObject.name = "unit3dmodel";

        BattleChar battleChar = m_HeroObject.GetComponentInChildren<BattleChar>(true);
        // At least 5.5, e.g. heights 2 and 2 give 5.5, heights 3 and 4 give 7.
        float vertOffset = Mathf.Max(5.5f, battleChar.fixedLowerHeight + battleChar.fixedUpperHeight);
        
        // Setting position
        m_HeroObject.transform.localPosition = Vector3.up * (battleChar.verticalMenuOffset - vertOffset);

        // Setting rotation
        m_HeroObject.transform.localRotation *= Quaternion.Euler(battleChar.menuRotationOffset);
    }

    private void Update()
    {
        if (!m_LoadingSpinner.activeSelf && m_CurrentLoadKey >= 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, true, null);
        }
        else if (m_LoadingSpinner.activeSelf && m_CurrentLoadKey < 0)
        {
            ZoopAnimation.StartZoop(m_LoadingSpinner, false, null);
        }
    }

    private void OnDisable()
    {
        // Any load still running is destroyed when it arrives, since its key cannot match -1.
        m_CurrentLoadKey = -1;
        if (m_HeroObject != null)
        {
            Destroy(m_HeroObject);
        }
    }
}

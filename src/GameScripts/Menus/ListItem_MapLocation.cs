/*
 * Fills one entry of the map location list: the upper-cased name, a "LEVEL n+" label and an island
 * prefab loaded asynchronously under a name built from the location name, plus star fill, particle
 * play and pause, and the locked, unlocked and unlocking looks. SetDarkened stores its flag, so a
 * darkening asked for before the island arrives is applied once the prefab loads. The unlock
 * coroutine clears menu_Map.s_PlayingIslandUnlockSequence when it finishes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Spine.Unity;
using System.Globalization;
using System.Collections;

[Serializable]
public class ListItem_MapLocation : MonoBehaviour
{
    [SerializeField]
    private Text m_NameText;
    [SerializeField]
    private Text m_LevelText;
    [SerializeField]
    private Text m_ProgressText;
    [SerializeField]
    private Image m_ProgressBar;
    [SerializeField]
    private Image[] m_StarImages = new Image[0];
    [SerializeField]
    private Image m_LockedImage;
    [SerializeField]
    private Transform m_IslandParent;
    [SerializeField]
    private SkeletonGraphic unlockSkeletonGraphic;

    /// <summary>
    /// Last requested darkened state, kept so the asynchronously loaded island can pick it up when
    /// it arrives.
    /// </summary>
    private bool m_Darkened = false;

    /// <summary>
    /// Stays null until the island prefab has loaded, so until then SetDarkened only records the
    /// flag.
    /// </summary>
    private SkeletonGraphic islandSkeletonGraphic;

    public void Setup(menu_Map.MapLocation mapLocation)
    {
        m_NameText.text = mapLocation.m_LocationName.ToUpper();
        m_LevelText.text = String.Format("  LEVEL {0}+", mapLocation.m_LevelRequirement);

        // Lower-casing first matters because ToTitleCase leaves words that are all upper case
        // unchanged, e.g. "sunny coast" becomes "Sunny Coast", then "SunnyCoast_Island" once
        // spaces are removed.
        string prefabName = mapLocation.m_LocationName.ToLower();
        // A fixed en-US culture makes the prefab name the same whatever the device locale is.
        TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
        prefabName = myTI.ToTitleCase(prefabName).Replace(" ", String.Empty) + "_Island";
        this.name = "ListItem_" + mapLocation.m_LocationName;
        // The callback may run after Setup has returned, so it reads the current m_Darkened, not
        // the value at call time.
        Singleton<ABM>.Instance.GetPrefabAsync(prefabName, (GameObject prefab) =>
        {  
            if (prefab != null)
            {
                GameObject child = GameObject.Instantiate(prefab);
                // SetParent keeps the world position, so the local transform is reset to put the
                // island at the anchor's origin at unit scale.
                child.transform.SetParent(m_IslandParent);
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
                islandSkeletonGraphic = child.GetComponentInChildren<SkeletonGraphic >();
                // Applies any darkening that was requested while the prefab was still loading.
                SetDarkened(m_Darkened);
            }
            else
            {
                Debug.LogError(String.Format("prefab not found: {0}",prefabName));
            }
        });
        
    }

    private void OnDisabled()
    {
        unlockSkeletonGraphic = null;
        islandSkeletonGraphic = null;
    }

    public void FillStars(float amount)
    {
        for (int i = 0; i < m_StarImages.Length; i++)
        {
            // Each star i shows the part of amount above i, e.g. amount 2.5 with three stars gives
            // fills 1, 1 and 0.5.
            m_StarImages[i].fillAmount = Mathf.Clamp01(amount - i);
        }
    }

    public void SetParticleEffectsActive(bool active)
    {
        // Covers the island's particle systems only once it has been instantiated under this item.
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particleSystems)
        {
            if (active)
            {
                ps.Play();
            }
            else
            {
                ps.Pause();
            }  
        }
    }

    public void PlayUnlockAnim()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_world_unlock");
        StartCoroutine(unlockGraphicSequence());
    }

    public void SetDarkened(bool darkened)
    {
        m_Darkened = darkened;
        if (islandSkeletonGraphic != null)
        {
            // Freezing stops the island animation, and the black tint turns it into a silhouette.
            islandSkeletonGraphic.freeze = darkened;
            islandSkeletonGraphic.color = darkened ? Color.black : Color.white;
        }
    }

    /// <summary>
    /// Darkens at once and shows the unlock graphic, restores colour after 1 s, then after 0.4 s
    /// more of scaled time clears the menu's unlock-in-progress flag.
    /// </summary>
    private IEnumerator unlockGraphicSequence()
    {
        SetDarkened(true);
        unlockSkeletonGraphic.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        SetDarkened(false);
        yield return new WaitForSeconds(0.4f);

        menu_Map.s_PlayingIslandUnlockSequence = false;

        yield return null;
    }

    public void Lock()
    {
        SetDarkened(true);
        m_LockedImage.gameObject.SetActive(true);
        unlockSkeletonGraphic.gameObject.SetActive(false);
        // Searched under the island anchor, so if the island has not loaded yet no animation is
        // set.
        SkeletonGraphic skel = m_IslandParent.GetComponentInChildren<SkeletonGraphic>();
        if (skel != null) skel.AnimationState.SetAnimation(0, "Locked", true);
    }

    public void Unlock()
    {
        SetDarkened(false);
        m_LockedImage.gameObject.SetActive(false);
        unlockSkeletonGraphic.gameObject.SetActive(false);
        SkeletonGraphic skel = m_IslandParent.GetComponentInChildren<SkeletonGraphic>();
        if (skel != null) skel.AnimationState.SetAnimation(0, "Unlocked", true);
    }
}

/*
 * Shows one of seven reticle objects on a character and hides the rest, turning its particles by
 * half a turn when flipped. Each public Show method hands its object to ShowReticle and then
 * records which reticle is current. OnEnable reads that record to decide whether to fire the
 * animator's pulse trigger.
 */
using UnityEngine;

public class CharIndicator : MonoBehaviour
{
    private enum ReticleShown
    {
        None,
        CharacterUnselected,
        EnemySelected,
        EnemyUnselected,
        EnemyTurn,
        HeroSelected,
        HeroUnselected,
        HeroTurn
    }

    public GameObject m_CharacterUnselected;

    public GameObject m_EnemySelected;
    public GameObject m_EnemyUnselected;
    public GameObject m_EnemyTurn;

    public GameObject m_HeroSelected;
    public GameObject m_HeroUnselected;
    public GameObject m_HeroTurn;

    public Animator animator;

    #region Cached Components

    GameObject[] m_Indicators;

    #endregion

    #region Private Variables

    ReticleShown currentReticle;

    #endregion

    public void ShowCharacterUnselected(bool flipped)
    {
        ShowReticle(m_CharacterUnselected, flipped);
        currentReticle = ReticleShown.CharacterUnselected;
    }

    public void ShowEnemySelected(bool flipped)
    {
        ShowReticle(m_EnemySelected, flipped);
        currentReticle = ReticleShown.EnemySelected;
    }

    public void ShowEnemyUnselected(bool flipped)
    {
        ShowReticle(m_EnemyUnselected, flipped);
        currentReticle = ReticleShown.CharacterUnselected;
    }

    public void ShowEnemyTurn(bool flipped)
    {
        ShowReticle(m_EnemyTurn, flipped);
        currentReticle = ReticleShown.EnemyTurn;
    }

    public void ShowHeroSelected(bool flipped)
    {
        ShowReticle(m_HeroSelected, flipped);
        currentReticle = ReticleShown.HeroSelected;
    }

    public void ShowHeroUnselected(bool flipped)
    {
        ShowReticle(m_HeroUnselected, flipped);
        currentReticle = ReticleShown.CharacterUnselected;
    }

    public void ShowHeroTurn(bool flipped)
    {
        ShowReticle(m_HeroTurn, flipped);
        currentReticle = ReticleShown.HeroTurn;
    }

    void ShowReticle(GameObject reticle, bool flipped)
    {
        // The array is built on first use from the assigned fields. Every field must be set,
        // because SetActive is called on each entry.
        if(m_Indicators == null)
        {
            m_Indicators = new GameObject[]
            {
                m_CharacterUnselected,
                m_EnemySelected,
                m_EnemyUnselected,
                m_EnemyTurn,
                m_HeroSelected,
                m_HeroUnselected,
                m_HeroTurn
            };
        }

        // A flipped reticle gets PI radians, which is half a turn. Otherwise it gets 0.
        SetRotation(flipped ? Mathf.PI : 0);

        foreach (var currentReticle in m_Indicators)
        {
            // Only the entry that is the same object as reticle stays active. If nothing matches,
            // every indicator is hidden.
            currentReticle.SetActive(currentReticle == reticle);
        }
    }

    public void SetRotation(float radians)
    {
        // Passing true includes inactive children, so hidden reticles get the rotation too and
        // show it when they are next activated.
        foreach (var particleEmitter in GetComponentsInChildren<ParticleSystem>(true))
        {
            particleEmitter.startRotation = radians;
        }
    }

    void OnEnable()
    {
        // Before any Show call the field holds None, so the first enable always pulses.
        if(currentReticle != ReticleShown.EnemyTurn)// turns have a weird effect where they pulse more, at seemingly random radii. Skipping this throb in particular helps it feel less jarring.
        {
            animator.SetTrigger("Pulse");
        }
    }
}

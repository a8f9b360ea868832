/*
 * Drives one character's overhead UI. Awake moves the health bar, optional health text, status bar
 * and strong/weak indicators under separate parents and gives each a UITintable.
 * SetBattleCharacter binds a character to those child widgets. Each Update fades the widgets in or
 * out and moves them all to the character's projected overhead point. Because the widgets are
 * reparented away from this object, they are tracked in m_HandledTransforms and m_HandledTints
 * rather than found as children, and the damage, heal and bonus-effect methods just forward to the
 * health bar and indicators.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DMCharacterUIHandler : MonoBehaviour
{
    #region Serialized Variables

    [SerializeField]
    DMHealthBar m_HealthBar;
    [SerializeField]
    GameObject m_HealthText;
    [SerializeField]
    Text m_NameText;
    [SerializeField]
    DMStatusBar m_StatusBar;
    [SerializeField]
    DMStrongWeakIndicators m_StrongWeakIndicators;

    /// <summary>
    /// Target parents for the reparenting done in Awake.
    /// </summary>
    [SerializeField]
    Transform m_HealthBarParent;
    [SerializeField]
    Transform m_HealthTextParent;
    [SerializeField]
    Transform m_StatusBarParent;
    [SerializeField]
    Transform m_IndicatorParent;

    /// <summary>
    /// When set, PositionUI does nothing, and Awake leaves the health text under its own parent and
    /// out of the fade list.
    /// </summary>
    [SerializeField]
    bool m_DontReposition;
    #endregion

    /// <summary>
    /// Set from outside to make the widgets fade out on the next Update whatever the character's
    /// state.
    /// </summary>
    [System.NonSerialized]
    public bool m_Hide;

    BattleCharacter m_BattleCharacter;
    /// <summary>
    /// Last visibility applied by SetVisible, so a fade starts only when it changes.
    /// </summary>
    bool m_Visible;

    List<Transform> m_HandledTransforms = new List<Transform>();
    List<UITintable> m_HandledTints = new List<UITintable>();

    static readonly float FADE_DURATION = 0.25f;

    /// <summary>
    /// Null is logged and ignored, and rebinding the same character does nothing; taking over a
    /// handler already bound to another character is logged but still goes ahead.
    /// </summary>
    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        if(battleCharacter == null)
        {
            Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Null battleCharacter");
            return;
        }

        if(battleCharacter == m_BattleCharacter)
        {
            return;
        }

        if(IsInUse())
        {
            Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Stealing a character UI handler that is already being used.\n" +
                "Current character id: " + m_BattleCharacter.character.id + " unitID: " + m_BattleCharacter.character.unitID + " teamIndex: " + m_BattleCharacter.teamIndex + "\n" +
                "New character id: " + battleCharacter.character.id + " unitID: " + battleCharacter.character.unitID + " teamIndex: " + battleCharacter.teamIndex);
        }

        m_BattleCharacter = battleCharacter;

        m_HealthBar.SetBattleCharacter(battleCharacter);
        m_StatusBar.SetBattleCharacter(battleCharacter);
        m_StrongWeakIndicators.ClearBonusDamageEffects();

        if(m_NameText != null && battleCharacter != null && battleCharacter.character != null)
        {
            m_NameText.text = battleCharacter.character.displayName;
        }
    }

    public void ClearBattleCharacter()
    {
        m_BattleCharacter = null;

        m_HealthBar.ClearBattleCharacter();
        m_StatusBar.ClearBattleCharacter();
        m_StrongWeakIndicators.ClearBonusDamageEffects();
    }

    /// <summary>
    /// Acts on the reparented widgets, not on this object, so each draws behind its siblings under
    /// its own parent.
    /// </summary>
    public void SetAsFirstSibling()
    {
        foreach(Transform t in m_HandledTransforms)
        {
            t.transform.SetAsFirstSibling();
        }
    }

    #region Strong Weak Bonus Damage Indicators
    public void ShowBonusDamageEffect(float damgeModifier)
    {
        m_StrongWeakIndicators.ShowBonusDamageEffect(damgeModifier);
    }

    public void ClearBonusDamageEffects()
    {
        m_StrongWeakIndicators.ClearBonusDamageEffects();
    }
    #endregion

    #region Health Bar Potential Damage Calculations
    public float AddPotentialDamage(float damage)
    {
        return m_HealthBar.AddPotentialDamage(damage);
    }

    public float AddPotentialHeal(float heal)
    {
        return m_HealthBar.AddPotentialHeal(heal);
    }

    public void ClearPotentialHealthChanges()
    {
        m_HealthBar.ClearPotentialHealthChanges();
    }
    #endregion

    public BattleCharacter GetBattleCharacter()
    {
        return m_BattleCharacter;
    }

    public bool IsInUse()
    {
        return m_BattleCharacter != null;
    }

    /// <summary>
    /// Moves this object and every handled widget to one canvas position projected from the
    /// character's overhead point; skipped with no bound character or no top-level canvas.
    /// </summary>
    public void PositionUI()
    {
        if(m_DontReposition || m_BattleCharacter == null)
        {
            return;
        }

        Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
        if(canvas == null)
        {
            return;
        }

        Vector3 overheadPoint = m_BattleCharacter.battleChar.GetFixedOverheadPoint();
        Vector3 projectedPos = Core.Util.ProjectOntoCanvas(overheadPoint, canvas);

        transform.position = projectedPos;
        foreach(Transform t in m_HandledTransforms)
        {
            t.position = projectedPos;
        }
    }

    void FadeIn()
    {
        foreach(UITintable t in m_HandledTints)
        {
            t.gameObject.SetActive(true);
            // Alpha resets to zero only when no fade is running, so reversing a fade-out part way
            // continues from the current alpha.
            if(!t.IsFading())
            {
                t.SetAlpha(0.0f);
            }
            t.StartFadeIn(FADE_DURATION);
        }
    }

    void FadeOut()
    {
        for(int i = 0; i < m_HandledTints.Count; ++i)
        {
            // Per-iteration copy for the callback, which deactivates the widget once its fade-out
            // ends.
            int index = i;

            m_HandledTints[index].StartFadeOut(FADE_DURATION, delegate ()
            {
                m_HandledTints[index].gameObject.SetActive(false);
            });
        }
    }

    void SetVisible()
    {
        // A dead character's UI is hidden only once its death handler also reports dead and the
        // health bar has finished animating, so the final drain is seen before the fade.
        bool deathPerformed = m_BattleCharacter != null && m_BattleCharacter.character.isDead && m_BattleCharacter.deathHandler.IsDead() && !m_HealthBar.IsUpdating();
        bool visible = !m_Hide && m_BattleCharacter != null && !deathPerformed;
        if(visible == m_Visible)
        {
            return;
        }
        m_Visible = visible;

        if(m_Visible)
        {
            FadeIn();
        }
        else
        {
            FadeOut();
        }
    }

    void Awake()
    {
        m_HandledTransforms.Add(m_HealthBar.transform);
        m_HealthBar.transform.SetParent(m_HealthBarParent, false);

        if(m_HealthText != null && !m_DontReposition)
        {
            m_HandledTransforms.Add(m_HealthText.transform);
            m_HealthText.transform.SetParent(m_HealthTextParent, false);
        }

        m_HandledTransforms.Add(m_StatusBar.transform);
        m_StatusBar.transform.SetParent(m_StatusBarParent, false);

        m_HandledTransforms.Add(m_StrongWeakIndicators.transform);
        m_StrongWeakIndicators.transform.SetParent(m_IndicatorParent, false);

        // Every handled widget gets a UITintable, adding one if absent, and starts inactive so the
        // first visible state fades in.
        for(int i = 0; i < m_HandledTransforms.Count; ++i)
        {
            UITintable tint = m_HandledTransforms[i].GetComponent<UITintable>();
            if(tint == null)
            {
                tint = m_HandledTransforms[i].gameObject.AddComponent<UITintable>();
            }

            m_HandledTints.Add(tint);
            m_HandledTransforms[i].gameObject.SetActive(false);
        }
    }

    void Update()
    {
        SetVisible();
        PositionUI();
    }
}

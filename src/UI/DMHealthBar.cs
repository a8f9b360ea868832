/*
 * Animates a character's health bar and health text. When the character flags a value update,
 * UpdateValues queues changed targets for max health, shield and health, and LerpValues plays the
 * queued changes one at a time along m_LerpCurve. Previewed damage and heal from
 * AddPotentialDamage and AddPotentialHeal are drawn on top of the displayed values. Any change
 * sets m_UpdateNeeded, and Update redraws bars and text at most once per frame through
 * UpdateBarsAndText, while SetBattleCharacter snaps all values to the character and drops pending
 * animations.
 */
using Core;
using System.Collections.Generic;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class DMHealthBar : MonoBehaviour
{
    /// <summary>
    /// Which displayed value is animating; None means idle.
    /// </summary>
    enum ValueUpdate
    {
        None,
        MaxHealth,
        Health,
        Shield
    }

    #region Serialized variables
    [SerializeField]
    AnimationCurve m_LerpCurve;

    [SerializeField]
    Text m_HealthText;
    [SerializeField]
    Image m_HealthBar;
    [SerializeField]
    Image m_ShieldBar;
    [SerializeField]
    Image m_DamageBar;
    [SerializeField]
    Image m_HealBar;
    [SerializeField]
    Image m_GlowBar;

    [SerializeField]
    Color m_DamageGlowColour = Color.red;
    [SerializeField]
    Color m_HealGlowColour = Color.green;
    #endregion

    BattleCharacter m_BattleCharacter;

    /// <summary>
    /// Displayed values, which trail the character's real values while animating.
    /// </summary>
    float m_MaxHealth;
    float m_Health;
    float m_Shield;
    /// <summary>
    /// Accumulated previewed damage and heal, reset by ClearPotentialHealthChanges.
    /// </summary>
    float m_Damage;
    float m_Heal;

    float m_LerpDuration;
    float m_LerpTimer;
    float m_FromValue;
    float m_ToValue;

    ValueUpdate m_ValueUpdate;
    bool m_UpdateNeeded;

    /// <summary>
    /// Per-value queues of targets; m_ValueUpdates holds the order to play them, one entry per
    /// queued target.
    /// </summary>
    List<float> m_MaxHealthUpdates = new List<float>();
    List<float> m_HealthUpdates = new List<float>();
    List<float> m_ShieldUpdates = new List<float>();
    List<ValueUpdate> m_ValueUpdates = new List<ValueUpdate>();

    /// <summary>
    /// Lerp duration is the change as a fraction of max health divided by this rate, so a full-bar
    /// change takes one second of Time.deltaTime.
    /// </summary>
    const float LERP_RATE = 1.0f;

    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        if(battleCharacter == null)
        {
            return;
        }

        m_BattleCharacter = battleCharacter;

        m_MaxHealthUpdates.Clear();
        m_HealthUpdates.Clear();
        m_ShieldUpdates.Clear();
        m_ValueUpdates.Clear();

        m_MaxHealth = m_BattleCharacter.character.maxHP;
        m_Health = m_BattleCharacter.character.hp;
        m_Shield = m_BattleCharacter.character.shield;

        m_ValueUpdate = ValueUpdate.None;

        UpdateBarsAndText();
    }

    public void ClearBattleCharacter()
    {
        m_BattleCharacter = null;
    }

    public float CalculateDisplayHealth(float displayDamage, float displayHeal)
    {
        return (m_Health - displayDamage + displayHeal);
    }

    /// <summary>
    /// Shield left after previewed damage, e.g. shield 20 and damage 30 give 0.
    /// </summary>
    public float CalculateDisplayShields()
    {
        return Mathf.Max(m_Shield - m_Damage, 0);
    }

    /// <summary>
    /// Previewed damage beyond the shield, capped at current health: shield 20, damage 30, health
    /// 100 give 10.
    /// </summary>
    public float CalculateDisplayDamage()
    {
        return Mathf.Clamp(m_Damage - m_Shield, 0.0f, m_Health);
    }

    /// <summary>
    /// Previewed heal capped at missing health: max 100, health 70, heal 50 give 30.
    /// </summary>
    public float CalculateDisplayHeal()
    {
        return Mathf.Clamp(m_Heal, 0.0f, Mathf.Max(m_MaxHealth - m_Health, 0));
    }

    /// <summary>
    /// Returns the part of this hit that reaches health, given the damage already previewed. With
    /// shield 20 and health 100, a first 30 returns 10; a second 30 finds no shield left and 90
    /// health shown, so it returns 30.
    /// </summary>
    public float AddPotentialDamage(float damage)
    {
        damage = Mathf.Round(damage);

        float appliedDamage = Mathf.Clamp(damage - CalculateDisplayShields(), 0.0f, CalculateDisplayHealth(CalculateDisplayDamage(), 0.0f));

        m_Damage += damage;
        m_UpdateNeeded = true;

        return appliedDamage;
    }

    public float AddPotentialHeal(float heal)
    {
        heal = Mathf.Round(heal);

        // With max 100 and health 70, a first heal of 20 returns 20 and a second of 20 returns
        // only 10.
        float appliedHeal = Mathf.Clamp(heal, 0.0f, m_MaxHealth - CalculateDisplayHealth(0.0f, CalculateDisplayHeal()));

        m_Heal += heal;
        m_UpdateNeeded = true;

        return appliedHeal;
    }

    public void ClearPotentialHealthChanges()
    {
        m_Damage = 0;
        m_Heal = 0;

        m_UpdateNeeded = true;
    }

    /// <summary>
    /// True while a change is animating or queued; the character UI handler waits for this to end
    /// before fading out a dead character.
    /// </summary>
    public bool IsUpdating()
    {
        return m_ValueUpdates.Count > 0 || m_ValueUpdate != ValueUpdate.None;
    }

    void UpdateValues()
    {
        // Compares with the newest queued target, not the displayed value, so a change already
        // queued is not queued again.
        float lastMaxHealth = m_MaxHealthUpdates.Count > 0 ? m_MaxHealthUpdates[m_MaxHealthUpdates.Count-1] : m_MaxHealth;
        float lastHealth = m_HealthUpdates.Count > 0 ? m_HealthUpdates[m_HealthUpdates.Count-1] : m_Health;
        float lastShield = m_ShieldUpdates.Count > 0 ? m_ShieldUpdates[m_ShieldUpdates.Count-1] : m_Shield;

        float maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 0.0f);
        float health = Mathf.Max(m_BattleCharacter.character.hp, 0.0f);
        // Shield is the sum of the character's Shield effects, each floored at zero.
        float shield = 0;

        foreach(Effect shieldEffect in m_BattleCharacter.character.GetEffectsOfType(EffectType.Shield))
        {
            shield += Mathf.Max(shieldEffect.setAmount, 0.0f);
        }

        // if value changed, add to the update lists
        if(!Core.Util.Approximately(maxHealth, lastMaxHealth))
        {
            m_MaxHealthUpdates.Add(maxHealth);
            m_ValueUpdates.Add(ValueUpdate.MaxHealth);
        }
        if(!Core.Util.Approximately(shield, lastShield))
        {
            m_ShieldUpdates.Add(shield);
            m_ValueUpdates.Add(ValueUpdate.Shield);
        }
        if(!Core.Util.Approximately(health, lastHealth))
        {
            m_HealthUpdates.Add(health);
            m_ValueUpdates.Add(ValueUpdate.Health);
        }
    }

    void LerpValues()
    {
        if(m_ValueUpdate != ValueUpdate.None)
        {
            m_UpdateNeeded = true;

            m_LerpTimer += Time.deltaTime;
            float timeRatio = Mathf.Clamp01(m_LerpTimer / m_LerpDuration);
            float lerpedValue = Mathf.Lerp(m_FromValue, m_ToValue, m_LerpCurve.Evaluate(timeRatio));

            if(m_ValueUpdate == ValueUpdate.MaxHealth)
            {
                m_MaxHealth = lerpedValue;
            }
            else if(m_ValueUpdate == ValueUpdate.Health)
            {
                m_Health = lerpedValue;
            }
            else if(m_ValueUpdate == ValueUpdate.Shield)
            {
                m_Shield = lerpedValue;
            }

            // The clamp above gives the exact target once the timer passes the duration, so the
            // update ends on that frame.
            if(m_LerpTimer > m_LerpDuration)
            {
                m_ValueUpdate = ValueUpdate.None;
            }
        }

        // The next queued change starts in the frame the previous one ends, animating from the
        // current displayed value.
        if(m_ValueUpdates.Count > 0 && m_ValueUpdate == ValueUpdate.None)
        {
            m_ValueUpdate = m_ValueUpdates[0];

            m_ValueUpdates.RemoveAt(0);

            if(m_ValueUpdate == ValueUpdate.MaxHealth)
            {
                m_FromValue = m_MaxHealth;
                m_ToValue = m_MaxHealthUpdates[0];

                m_MaxHealthUpdates.RemoveAt(0);
            }
            else if(m_ValueUpdate == ValueUpdate.Health)
            {
                m_FromValue = m_Health;
                m_ToValue = m_HealthUpdates[0];

                m_HealthUpdates.RemoveAt(0);
            }
            else if(m_ValueUpdate == ValueUpdate.Shield)
            {
                m_FromValue = m_Shield;
                m_ToValue = m_ShieldUpdates[0];

                m_ShieldUpdates.RemoveAt(0);
            }

            // E.g. health 100 to 60 with max 200 lasts 40 / 200 / 1 = 0.2 seconds.
            m_LerpDuration = Mathf.Abs(m_ToValue - m_FromValue) / m_MaxHealth / LERP_RATE;
            m_LerpTimer = 0.0f;
        }
    }

    /// <summary>
    /// Amounts are fractions of the bar's width: 0.2 to 0.5 fills about 0.3 of the image and shifts
    /// it right by 0.2 of its width, with each end pulled in by a small epsilon.
    /// </summary>
    void PositionAndFillBar(Image bar, float fromAmount, float toAmount)
    {
        fromAmount = Mathf.Clamp01(fromAmount);
        toAmount = Mathf.Clamp01(toAmount);

        fromAmount += Util.SUPER_LOW_PRECISION_EPSILON;
        toAmount -= Util.SUPER_LOW_PRECISION_EPSILON;

        bar.gameObject.SetActive(true);
        bar.fillAmount = Mathf.Clamp01(toAmount - fromAmount);

        RectTransform reference = bar.GetComponent<RectTransform>();

        reference.anchoredPosition = new Vector2(Mathf.Clamp01(fromAmount) * reference.sizeDelta.x, reference.anchoredPosition.y);
    }

    void UpdateBarsAndText()
    {
        float displayShield = CalculateDisplayShields();
        float displayDamage = CalculateDisplayDamage();
        float displayHeal = CalculateDisplayHeal();
        float displayHealth = CalculateDisplayHealth(displayDamage, displayHeal);

        string healthTextFormat = "{0}/{1}";

        // With shield, the shield segment fills from the left and the health segment starts after
        // the full shield amount.
        if(displayShield > Util.EPSILON)
        {
            healthTextFormat = "<color=#00E9FFFF>{0}</color>/{1}";
            PositionAndFillBar(m_HealthBar, m_Shield / m_MaxHealth, (m_Shield + displayHealth) / m_MaxHealth);
            PositionAndFillBar(m_ShieldBar, 0.0f, displayShield / m_MaxHealth);
        }
        else
        {
            PositionAndFillBar(m_HealthBar, 0.0f, displayHealth / m_MaxHealth);
            m_ShieldBar.gameObject.SetActive(false);
        }

        // A previewed loss shows a red damage segment over the lost part, over shield if some
        // remains or else over health; a previewed gain shows a green heal segment; with neither,
        // the damage, heal and glow bars are hidden.
        if(displayHealth + displayShield < m_Health + m_Shield - Util.LOW_PRECISION_EPSILON)
        {
            healthTextFormat = "<color=#FF8080FF>{0}</color>/{1}";

            if(displayShield > Util.LOW_PRECISION_EPSILON)
            {
                PositionAndFillBar(m_DamageBar, displayShield / m_MaxHealth, m_Shield / m_MaxHealth);
                PositionAndFillBar(m_GlowBar, displayShield / m_MaxHealth, m_Shield / m_MaxHealth);
            }
            else
            {
                PositionAndFillBar(m_DamageBar, displayHealth / m_MaxHealth, m_Health / m_MaxHealth);
                PositionAndFillBar(m_GlowBar, displayHealth / m_MaxHealth, m_Health / m_MaxHealth);
            }

            UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_DamageGlowColour, m_GlowBar.color.a));

            m_HealBar.gameObject.SetActive(false);
        }
        else if(displayHealth + displayShield > m_Health + m_Shield + Util.LOW_PRECISION_EPSILON)
        {
            healthTextFormat = "<color=#30FF30FF>{0}</color>/{1}";
            PositionAndFillBar(m_HealBar, m_Health / m_MaxHealth, displayHealth / m_MaxHealth);
            PositionAndFillBar(m_GlowBar, m_Health / m_MaxHealth, displayHealth / m_MaxHealth);

            UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_HealGlowColour, m_GlowBar.color.a));

            m_DamageBar.gameObject.SetActive(false);
        }
        else
        {
            m_DamageBar.gameObject.SetActive(false);
            m_HealBar.gameObject.SetActive(false);
            m_GlowBar.gameObject.SetActive(false);
        }

        if(m_HealthText != null)
        {
            // Subtracting EPSILON before the ceiling rounds fractions up but keeps whole values:
            // 45.3 shows 46 and 46.0 shows 46.
            m_HealthText.text = string.Format(healthTextFormat, GameUtil.FormatNumber(Mathf.CeilToInt(displayHealth + displayShield - Util.EPSILON)), GameUtil.FormatNumber(Mathf.CeilToInt(m_MaxHealth - Util.EPSILON)));
        }
    }

    void OnEnable()
    {
        // Catches changes made while the bar was disabled.
        if(m_BattleCharacter != null)
        {
            UpdateValues();
        }
    }

    void Update()
    {
        if(m_BattleCharacter == null)
        {
            return;
        }

        // New targets are read only when the character flags an update; animation and redraw still
        // run every frame.
        if(m_BattleCharacter.IsValueUpdateRequired())
        {
            UpdateValues();
        }

        LerpValues();

        if(m_UpdateNeeded)
        {
            m_UpdateNeeded = false;

            if(m_BattleCharacter != null)
            {
                UpdateBarsAndText();
            }
        }
    }
}

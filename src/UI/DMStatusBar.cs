/*
 * Shows a character's status effects as a row of panels. UpdateStatusEffects filters the
 * character's effects and groups them by effect type, merging groups whose category is in
 * COMBINED_EFFECTS into one panel and giving other effects a panel each. It then reuses panels
 * whose effect lists still match, animates out and destroys the rest, and creates panels for
 * unmatched groups. It runs on binding, on enable, when the shared filter flag changes and when
 * the character flags an update.
 */
using Core;
using Core.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DMStatusBar : MonoBehaviour
{
    #region Serialized Variables
    [SerializeField]
    DMStatusPanel m_StatusPanelPrefab;
    [SerializeField]
    Transform m_StatusPanelParent;

    /// <summary>
    /// Skips the type filter so every visible effect is shown.
    /// </summary>
    [SerializeField]
    bool m_DontFilter;
    #endregion

    BattleCharacter m_BattleCharacter;
    List<DMStatusPanel> m_ActiveStatusPanels = new List<DMStatusPanel>(10);

    /// <summary>
    /// Local copy of s_FilterStatusEffects, used to notice when the shared flag changes.
    /// </summary>
    bool m_FilteringStatusEffects = true;

    /// <summary>
    /// Shared by every status bar; each one rebuilds its panels on the next Update after this
    /// changes.
    /// </summary>
    public static bool s_FilterStatusEffects = true;

    static readonly List<EffectType> SHOWN_EFFECTS = new List<EffectType>()
    {
        EffectType.Buff,
        EffectType.Debuff
    };

    static readonly List<EffectType> COMBINED_EFFECTS = new List<EffectType>()
    {
        EffectType.Buff,
        EffectType.Debuff,
        EffectType.Resistance,
        EffectType.Shield,
    };

    /// <summary>
    /// Existing panels are destroyed at once before rebuilding for the new character, so none carry
    /// over between characters.
    /// </summary>
    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        ClearStatusEffects();
        gameObject.SetActive(true);

        m_BattleCharacter = battleCharacter;
        UpdateStatusEffects();
    }

    public void ClearBattleCharacter()
    {
        ClearStatusEffects();
        gameObject.SetActive(false);
        m_BattleCharacter = null;
    }

    /// <summary>
    /// Tints each panel: white by default, red when none of its effects can be cleansed, and green,
    /// overriding red, when any of its effects is in the given list.
    /// </summary>
    public void DisplayPotentialCleanse(List<Effect> potentiallyRemovedEffects)
    {
        foreach(DMStatusPanel statusPanel in m_ActiveStatusPanels)
        {
            List<Effect> effects = statusPanel.GetStatusEffects();
            statusPanel.m_SpriteSwapper.myImg.color = Color.white;
            if(!effects.Any(x => x.isCleansable))
            {
                statusPanel.m_SpriteSwapper.myImg.color = Color.red;
            }
            if(effects.Any(x => potentiallyRemovedEffects.Contains(x)))
            {
                statusPanel.m_SpriteSwapper.myImg.color = Color.green;
            }
        }
    }

    public void ClearPotentialCleanse()
    {
        foreach(DMStatusPanel statusPanel in m_ActiveStatusPanels)
        {
            statusPanel.m_SpriteSwapper.myImg.color = Color.white;
        }
    }

    void ClearStatusEffects()
    {
        foreach(DMStatusPanel p in m_ActiveStatusPanels)
        {
            Destroy(p.gameObject);
        }

        m_ActiveStatusPanels.Clear();
    }

    List<Effect> FilterStatusEffects(List<Effect> activeStatusEffects)
    {
        // Hidden effects are always dropped; with filtering on, only Buff, Debuff and pet effects
        // remain.
        List<Effect> filteredStatusEffects = activeStatusEffects.Where(x => x.isVisible).ToList();
        if(!m_DontFilter && m_FilteringStatusEffects)
            filteredStatusEffects = filteredStatusEffects.Where(x => SHOWN_EFFECTS.Contains(x.type) || x.isPetEffect).ToList();
        return filteredStatusEffects;
    }

    void UpdateStatusEffects()
    {
        List<Effect> filteredStatusEffects = FilterStatusEffects(m_BattleCharacter.character.GetAllEffects());

        Dictionary<GSEffectType, List<Effect>> effectDictionaryByGSType = new Dictionary<GSEffectType, List<Effect>>();
        foreach(Effect effect in filteredStatusEffects)
        {
            // Grouping keeps the order effects arrive in; the order-sensitive SequenceEqual match
            // below treats a reordered group as a new one.
            if(!effectDictionaryByGSType.ContainsKey(effect.effectType))
            {
                effectDictionaryByGSType[effect.effectType] = new List<Effect>();
            }

            effectDictionaryByGSType[effect.effectType].Add(effect);
        }

        // Effects on the same backgrounds
        List<List<Effect>> combinedEffects = new List<List<Effect>>();
        foreach(KeyValuePair<GSEffectType, List<Effect>> entry in effectDictionaryByGSType)
        {
            if(COMBINED_EFFECTS.Contains(entry.Key.type))
            {
                // all effects of the same type into single entry
                combinedEffects.Add(entry.Value);
            }
            else
            {
                // one effect per entry
                foreach(Effect e in entry.Value)
                {
                    combinedEffects.Add(new List<Effect>() { e });
                }
            }
        }

        // Auto pet effects
        for(int i = combinedEffects.Count - 1; i >= 0; i--)
        {
            List<Effect> e = combinedEffects[i];
            for(int j = e.Count - 1; j >= 0; j--)
            {
                Effect e2 = e[j];
                if(e2.isPetEffect && e.Count > 1)
                {
                    e.Remove(e2);
                    combinedEffects.Add(new List<Effect>() { e2 });  // pet gets its own panel
                }
            }
        }

        // Update panel to match our effect data
        for(int i = 0; i < m_ActiveStatusPanels.Count; i++)
        {
            DMStatusPanel statusPanel = m_ActiveStatusPanels[i];
            List<Effect> panelEffects = statusPanel.GetStatusEffects();
            List<Effect> matchingEffects = combinedEffects.FirstOrDefault(x => x.SequenceEqual(panelEffects));

            if(matchingEffects == null)
            {
                if(gameObject.activeInHierarchy)
                {
                    ZoopAnimation.StartZoop(statusPanel.gameObject, false, delegate ()
                    {
                        Destroy(statusPanel.gameObject);
                    });
                }
                else
                {
                    Destroy(statusPanel.gameObject);
                }

                m_ActiveStatusPanels.RemoveAt(i);
                --i;
            }
            else
            {
                statusPanel.Initialize(matchingEffects);
                combinedEffects.Remove(matchingEffects);
            }
        }

        // Groups left unclaimed get new panels; in an active bar they start inactive and zoop in.
        foreach(List<Effect> c in combinedEffects)
        {
            DMStatusPanel statusPanel = Instantiate(m_StatusPanelPrefab);

            m_ActiveStatusPanels.Add(statusPanel);
            statusPanel.Initialize(c);

            statusPanel.transform.SetParent(m_StatusPanelParent, false);
            if(gameObject.activeInHierarchy)
            {
                statusPanel.gameObject.SetActive(false);
                ZoopAnimation.StartZoop(statusPanel.gameObject, true);
            }
            else
            {
                statusPanel.gameObject.SetActive(true);
            }
        }

        // Re-lays out the row after panels were added or removed; the parent needs a UILayout
        // component.
        if(m_StatusPanelParent != null)
        {
            m_StatusPanelParent.GetComponent<UILayout>().ApplyLayout();
        }
    }

    void OnEnable()
    {
        // Catches changes made while the bar was disabled.
        if(m_BattleCharacter != null)
        {
            UpdateStatusEffects();
        }
    }

    void Update()
    {
        if(m_BattleCharacter == null)
        {
            return;
        }

        // Always update filter
        if(m_FilteringStatusEffects != s_FilterStatusEffects)
        {
            m_FilteringStatusEffects = s_FilterStatusEffects;
            UpdateStatusEffects();
        }

        if(m_BattleCharacter.IsValueUpdateRequired())
        {
            UpdateStatusEffects();
        }
    }
}

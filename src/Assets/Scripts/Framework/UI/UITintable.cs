/*
 * Multiplies the colours of UI graphics, shadows and outlines under this object by a tint. The
 * untinted colour of each element is stored by instance ID, so repeated tints do not compound. A
 * tint can be set at once, cross-faded over unscaled time, or changed by writing m_Tint, which
 * Update notices. Alpha fades drive a CanvasGroup that is added on demand. Before each tint, base
 * colours recorded by nested tintables above and below are merged in, and SetBaseColor writes a
 * new base into every enclosing tintable. Completion callbacks are cleared before they run, so a
 * callback may safely start another fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UITintable : MonoBehaviour {
    /// <summary>
    /// When false, only the Graphic, Shadow and Outline components on this object are tinted.
    /// </summary>
    public bool m_ApplyTintToChildren = true;
    /// <summary>
    /// Desired tint; Update reapplies it whenever it differs from the last applied tint.
    /// </summary>
    public Color m_Tint = Color.white;

    /// <summary>
    /// Records color as the base for graphic in every tintable on it or its parents, including
    /// inactive ones. Without a cross-fade, changeDiff stays white and the graphic shows the new
    /// base untinted until a tint is applied again. With a cross-fade, changeDiff comes from the
    /// last cross-fading parent.
    /// </summary>
    public static void SetBaseColor(Graphic graphic, Color color)
    {
        Color changeDiff = Color.white;
        UITintable[] parentsTintables = graphic.GetComponentsInParent<UITintable>(true);

        // Remove cross fading
        foreach (UITintable tintable in parentsTintables)
        {
            if (!tintable.m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                tintable.m_BaseColors.Add(graphic.GetInstanceID(), color);
            }
            else
            {
                tintable.m_BaseColors[graphic.GetInstanceID()] = color;
            }

            if (tintable.IsCrossFading())
            {
                changeDiff = Core.Util.DivideColors(graphic.color, tintable.m_BaseColors[graphic.GetInstanceID()]);
            }
        }

        // Set the graphic base color here
        graphic.color = color * changeDiff;
    }

    /// <summary>
    /// Restores recorded base colours on active child Graphics only. Unity also calls a method with
    /// this name when the component is reset in the editor.
    /// </summary>
    public void Reset()
    {
        Graphic[] graphics = GetComponentsInChildren<Graphic>();

        foreach (Graphic graphic in graphics)
        {
            if (m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                graphic.color = m_BaseColors[graphic.GetInstanceID()];
            }
        }
    }

    /// <summary>
    /// Shifts each channel by up to 0.1 either way without clamping; Update then reapplies the
    /// changed tint.
    /// </summary>
    public void AddABitOfRandomColor()
    {
        m_Tint.r += UnityEngine.Random.Range(-0.1f, 0.1f);
        m_Tint.g += UnityEngine.Random.Range(-0.1f, 0.1f);
        m_Tint.b += UnityEngine.Random.Range(-0.1f, 0.1f);
    }

    // Canvas group manipulation
    private CanvasGroup m_CanvasGroup;

    /// <summary>
    /// The CanvasGroup is found or added lazily and cached.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        m_CanvasGroup.alpha = alpha;
    }

    /// <summary>
    /// Reading alpha also adds a CanvasGroup if none exists; a new one starts at alpha 1.
    /// </summary>
    public float GetAlpha()
    {
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        return m_CanvasGroup.alpha;
    }

    private Color m_CurrentTint = Color.white;
    /// <summary>
    /// Untinted colours keyed by the instance ID of a Graphic, Shadow or Outline.
    /// </summary>
    private Dictionary<int, Color> m_BaseColors = new Dictionary<int, Color>();

    /// <summary>
    /// Stops any cross-fade without calling its completion action.
    /// </summary>
    public void SetTint(Color tintColor)
    {
        m_CrossFading = false;
        ApplyTint(tintColor);
    }

    private UnityAction m_CrossFadeCompleteAction;
    private bool m_CrossFading = false;
    private float m_CrossFadeDuration;
    private float m_CrossFadeTimer;
    private Color m_OriginTint = Color.black;
    private Color m_DestinationTint = Color.white;

    public void StartCrossFade(Color color, float duration, UnityAction completeAction = null)
    {
        // Applies any pending edit to m_Tint first, so the fade starts from the tint actually
        // shown.
        ApplyTint(m_Tint);
        m_CrossFading = true;
        m_OriginTint = m_CurrentTint;
        m_DestinationTint = color;
        m_CrossFadeDuration = duration;
        m_CrossFadeTimer = 0.0f;
        // Replaces an earlier completion action without calling it.
        m_CrossFadeCompleteAction = completeAction;
    }

    private UnityAction m_FadeCompleteAction;
    private bool m_Fading = false;
    private float m_OriginAlpha = 0.0f;
    private float m_DestinationAlpha = 0.0f;
    private float m_FadeDuration = 0.0f;
    private float m_FadeTimer = 0.0f;

    public void StartFade(float alpha, float duration, UnityAction completeAction = null)
    {
        m_Fading = true;
        // Starts from the current CanvasGroup alpha, adding the group if needed.
        m_OriginAlpha = GetAlpha();
        m_DestinationAlpha = alpha;
        m_FadeDuration = duration;
        m_FadeTimer = 0.0f;
        m_FadeCompleteAction = completeAction;
    }

    public void StartFadeOut(float duration, UnityAction completeAction = null)
    {
        StartFade(0.0f, duration, completeAction);
    }

    public void StartFadeIn(float duration, UnityAction completeAction = null)
    {
        StartFade(1.0f, duration, completeAction);
    }

    public bool IsCrossFading()
    {
        return m_CrossFading;
    }

    public bool IsFading()
    {
        return m_Fading;
    }

    /// <summary>
    /// Affects only alpha fades; a running cross-fade continues.
    /// </summary>
    public void ImmediatelyFinishFade()
    {
        if (m_Fading)
        {
            m_Fading = false;
            SetAlpha(m_DestinationAlpha);
            UnityAction action = m_FadeCompleteAction;
            m_FadeCompleteAction = null;
            if (action != null)
                action();
        }
    }

    /// <summary>
    /// Sets m_Tint and m_CurrentTint together so Update does not reapply the same tint. An element
    /// seen for the first time stores its current colour as its base. For example, base (1, 0.5,
    /// 0.5) under tint (0.5, 1, 1) shows (0.5, 0.5, 0.5).
    /// </summary>
    private void ApplyTint(Color tintColor)
    {
        m_Tint = tintColor;
        m_CurrentTint = tintColor;

        AddOriginColors();

        Graphic[] graphics = m_ApplyTintToChildren ? GetComponentsInChildren<Graphic>(true) : GetComponents<Graphic>();
        Shadow[] shadows = m_ApplyTintToChildren ? GetComponentsInChildren<Shadow>(true) : GetComponents<Shadow>();
        Outline[] outlines = m_ApplyTintToChildren ? GetComponentsInChildren<Outline>(true) : GetComponents<Outline>();
        
        foreach (Graphic graphic in graphics)
        {
            if (!m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                m_BaseColors.Add(graphic.GetInstanceID(), graphic.color);
            }
            graphic.color = m_BaseColors[graphic.GetInstanceID()] * tintColor;
        }
        foreach (Shadow shadow in shadows)
        {
            if (!m_BaseColors.ContainsKey(shadow.GetInstanceID()))
            {
                m_BaseColors.Add(shadow.GetInstanceID(), shadow.effectColor);
            }
            shadow.effectColor = m_BaseColors[shadow.GetInstanceID()] * tintColor;
        }
        foreach (Outline outline in outlines)
        {
            if (!m_BaseColors.ContainsKey(outline.GetInstanceID()))
            {
                m_BaseColors.Add(outline.GetInstanceID(), outline.effectColor);
            }
            outline.effectColor = m_BaseColors[outline.GetInstanceID()] * tintColor;
        }
    }

    /// <summary>
    /// Copies only IDs not already present, so this tintable's own entries win, then children's,
    /// then parents'. Both searches include this component itself.
    /// </summary>
    private void AddOriginColors()
    {
        UITintable[] childrenTintables = GetComponentsInChildren<UITintable>(true);
        UITintable[] parentsTintables = GetComponentsInParent<UITintable>(true);

        foreach (UITintable tintable in childrenTintables)
        {
            foreach (int graphicId in tintable.m_BaseColors.Keys)
            {
                if (!m_BaseColors.ContainsKey(graphicId))
                {
                    m_BaseColors.Add(graphicId, tintable.m_BaseColors[graphicId]);
                }
            }
        }

        foreach (UITintable tintable in parentsTintables)
        {
            foreach (int graphicId in tintable.m_BaseColors.Keys)
            {
                if (!m_BaseColors.ContainsKey(graphicId))
                {
                    m_BaseColors.Add(graphicId, tintable.m_BaseColors[graphicId]);
                }
            }
        }
    }

    void Update()
    {
        // Handle cross fading
        if (m_CrossFading)
        {
            // Unscaled time keeps fades running while Time.timeScale is 0.
            m_CrossFadeTimer += Time.unscaledDeltaTime;
            // Color.Lerp clamps its factor, so the frame that passes the duration lands exactly on
            // the destination.
            Color color = Color.Lerp(m_OriginTint, m_DestinationTint, m_CrossFadeTimer / m_CrossFadeDuration);
            ApplyTint(color);
            if (m_CrossFadeTimer > m_CrossFadeDuration)
            {
                m_CrossFading = false;
                UnityAction action = m_CrossFadeCompleteAction;
                m_CrossFadeCompleteAction = null;
                if (action != null)
                {
                    action();
                }
            }
        }
        // Handle fading
        if (m_Fading)
        {
            m_FadeTimer += Time.unscaledDeltaTime;
            float alpha = Mathf.Lerp(m_OriginAlpha, m_DestinationAlpha, m_FadeTimer / m_FadeDuration);
            SetAlpha(alpha);
            if (m_FadeTimer > m_FadeDuration)
            {
                m_Fading = false;
                UnityAction action = m_FadeCompleteAction;
                m_FadeCompleteAction = null;
                if (action != null)
                {
                    action();
                }
            }
        }

        // Picks up direct writes to m_Tint, such as from AddABitOfRandomColor or the inspector.
        if (m_Tint != m_CurrentTint)
        {
            ApplyTint(m_Tint);
        }
    }
}

/*
 * Layers status-effect materials on top of a renderer's own materials and fades, pulses and
 * removes them. Callers use the static methods with any GameObject; each finds a StatusEffects
 * among that object's children and works through integer handles, so several sources can share one
 * effect material and end it independently. The stack keeps one EffectMaterial per Material,
 * matched by instance ID, with index 0 the most recently applied or pulsed. Applying or pulsing an
 * effect fades out every other applied material, so one overlay shows at a time. Update advances
 * fades, strips materials whose fade-out has finished and drops entries with no handles left.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class StatusEffects : MonoBehaviour
{
    public Renderer             m_TargetRenderer;

    private List<EffectMaterial> m_StatusEffectStack = new List<EffectMaterial>();

    /// <summary>
    /// Returns -1 when the target has no StatusEffects; otherwise returns the handle to pass later
    /// to PulseEffect and EndEffect.
    /// </summary>
    public static int ApplyEffect(GameObject target, Material effectMaterial)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();

        if (statusEffects == null)
        {
            return -1;
        }

        return statusEffects.ApplyEffect(effectMaterial);
    }

    public static void PulseEffect(GameObject target, int effectHandle)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();

        if (statusEffects == null)
        {
            return;
        }

        statusEffects.PulseEffect(effectHandle);
    }

    public static void EndEffect(GameObject target, int effectHandle)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();

        if (statusEffects == null)
        {
            return;
        }

        statusEffects.EndEffect(effectHandle);
    }

    public static void ClearEffects(GameObject target)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();

        if (statusEffects == null)
        {
            return;
        }

        statusEffects.EndAllEffects();
    }

    /// <summary>
    /// Unlike ClearEffects this keeps handles, so the effects stay on the stack and can be faded in
    /// again by a later apply or pulse, or moved by TransferEffects.
    /// </summary>
    public static void HideEffects(GameObject target)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();

        if (statusEffects == null)
        {
            return;
        }

        statusEffects.HideAllEffects();
    }

    /// <summary>
    /// Copies every handle of every effect to the target under the same handle numbers and leaves
    /// the source as it was. The source is walked bottom-up because ApplyEffect inserts at index 0:
    /// stack [A, B, C] is applied as C, B, A and ends as [A, B, C]. Each apply fades the others
    /// out, so only A stays faded in on the target.
    /// </summary>
    public static void TransferEffects(GameObject fromGameObject, GameObject toGameObject)
    {
        StatusEffects fromStatusEffects = fromGameObject.GetComponentInChildren<StatusEffects>();
        StatusEffects toStatusEffects = toGameObject.GetComponentInChildren<StatusEffects>();

        if (fromStatusEffects == null || toStatusEffects == null)
        {
            return;
        }

        for (int i = 0; i < fromStatusEffects.m_StatusEffectStack.Count; i++)
        {
            int fromIndex = fromStatusEffects.m_StatusEffectStack.Count - 1 - i;
            foreach (int handle in fromStatusEffects.m_StatusEffectStack[fromIndex].m_Handles)
            {
                toStatusEffects.ApplyEffect(fromStatusEffects.m_StatusEffectStack[fromIndex].GetMaterial(), handle);
            }
        }
    }

    void Update()
    {
        // Clean up materials, remove effects, and check for applying the first effect in the stack
        for (int i = 0; i < m_StatusEffectStack.Count; i++)
        {
            m_StatusEffectStack[i].Update(m_TargetRenderer);

            // Clean-up runs before the removal check so that a removed entry never leaves its
            // material on the renderer. After RemoveAt the index steps back so the next entry is
            // not skipped.
            if (m_StatusEffectStack[i].IsReadyForCleanUp())
            {
                CleanUpMaterial(m_StatusEffectStack[i]);
            }

            if (m_StatusEffectStack[i].IsReadyForRemoval())
            {
                m_StatusEffectStack.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Returns one above the largest handle in use, or 0 when none is: handles 0 and 3 give 4.
    /// </summary>
    private int GetHandle()
    {
        int maxHandle = 0;

        foreach (EffectMaterial effect in m_StatusEffectStack)
        {
            foreach (int handle in effect.m_Handles)
            {
                if (handle >= maxHandle)
                {
                    maxHandle = handle + 1;
                }
            }
        }

        return maxHandle;
    }

    /// <summary>
    /// A handle of -1 allocates a new one, while TransferEffects passes existing numbers. A
    /// Material already on the stack reuses its entry without moving it to the top. ApplyMaterial
    /// skips materials already on the renderer.
    /// </summary>
    private int ApplyEffect(Material material, int handle = -1)
    {
        EffectMaterial effect = m_StatusEffectStack.Find(x => x.GetID() == material.GetInstanceID());

        if (effect == null)
        {
            effect = new EffectMaterial(material);
            m_StatusEffectStack.Insert(0, effect);
        }

        int returnHandle = handle < 0 ? GetHandle() : handle;

        effect.m_Handles.Add(returnHandle);
        ApplyMaterial(effect);
        effect.FadeIn(m_TargetRenderer);

        foreach (EffectMaterial other in m_StatusEffectStack)
        {
            if (other.m_ActiveMaterialIndex >= 0 && other.GetID() != effect.GetID())
            {
                other.FadeOut(m_TargetRenderer);
            }
        }

        return returnHandle;
    }

    /// <summary>
    /// Moves the effect to the top of the stack and re-attaches its material if Update had already
    /// stripped it, for example after HideEffects. An unknown handle is ignored.
    /// </summary>
    private void PulseEffect(int effectHandle)
    {
        EffectMaterial effect = m_StatusEffectStack.Find(x => x.m_Handles.Contains(effectHandle));

        if (effect == null)
        {
            return;
        }

        m_StatusEffectStack.Remove(effect);
        m_StatusEffectStack.Insert(0, effect);
        ApplyMaterial(effect);

        effect.Pulse(m_TargetRenderer);

        foreach (EffectMaterial other in m_StatusEffectStack)
        {
            if (other.m_ActiveMaterialIndex >= 0 && other.GetID() != effect.GetID())
            {
                other.FadeOut(m_TargetRenderer);
            }
        }
    }

    /// <summary>
    /// The effect fades out only when its last handle ends. The highest entry that still has
    /// handles is then re-attached and faded in, so an effect hidden underneath shows again. An
    /// unknown handle is ignored.
    /// </summary>
    private void EndEffect(int effectHandle)
    {
        EffectMaterial effect = m_StatusEffectStack.Find(x => x.m_Handles.Contains(effectHandle));

        if (effect == null)
        {
            return;
        }

        effect.m_Handles.Remove(effectHandle);

        if (effect.m_Handles.Count <= 0)
        {
            effect.FadeOut(m_TargetRenderer);

            for (int i = 0; i < m_StatusEffectStack.Count; i++)
            {
                if (m_StatusEffectStack[i].m_Handles.Count > 0)
                {
                    ApplyMaterial(m_StatusEffectStack[i]);
                    m_StatusEffectStack[i].FadeIn(m_TargetRenderer);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Clearing the handles lets Update drop each entry once its fade-out finishes.
    /// </summary>
    private void EndAllEffects()
    {
        foreach (EffectMaterial current in m_StatusEffectStack)
        {
            current.m_Handles.Clear();
            current.FadeOut(m_TargetRenderer);
        }
    }

    private void HideAllEffects()
    {
       foreach (EffectMaterial current in m_StatusEffectStack)
       {
            current.FadeOut(m_TargetRenderer);
       }
    }

    /// <summary>
    /// Renderer.materials returns a copy of the array, so the enlarged copy must be assigned back.
    /// The effect takes the last slot and that index is recorded. Effects already attached return
    /// early, so no material is added twice.
    /// </summary>
    private void ApplyMaterial(EffectMaterial materialToApply)
    {
        if (materialToApply.m_ActiveMaterialIndex >= 0)
        {
            return;
        }

        Material[] originalMaterials = m_TargetRenderer.materials;

        Array.Resize<Material>(ref originalMaterials, originalMaterials.Length + 1);
        originalMaterials[originalMaterials.Length - 1] = materialToApply.GetMaterial();
        m_TargetRenderer.materials = originalMaterials;
        materialToApply.m_ActiveMaterialIndex = originalMaterials.Length - 1;
    }

    /// <summary>
    /// Removes the slot and shifts later slots down by one. With [base, E1, E2] and E1 at index 1,
    /// the renderer becomes [base, E2]. E2's recorded index then drops from 2 to 1 in the loop
    /// below.
    /// </summary>
    private void CleanUpMaterial(EffectMaterial materialToCleanUp)
    {
        if (materialToCleanUp.m_ActiveMaterialIndex < 0)
        {
            return;
        }

        Material[] originalMaterials = m_TargetRenderer.materials;

        // Shift up the materials after the material being cleaned up
        for (int i = materialToCleanUp.m_ActiveMaterialIndex; i < m_TargetRenderer.materials.Length - 1; i++)
        {
            originalMaterials[i] = m_TargetRenderer.materials[i + 1];
        }

        Array.Resize<Material>(ref originalMaterials, originalMaterials.Length - 1);
        m_TargetRenderer.materials = originalMaterials;

        foreach (EffectMaterial material in m_StatusEffectStack)
        {
            if (material.m_ActiveMaterialIndex > materialToCleanUp.m_ActiveMaterialIndex)
            {
                material.m_ActiveMaterialIndex--;
            }
        }

        materialToCleanUp.m_ActiveMaterialIndex = -1;
    }

    /// <summary>
    /// Holds the fade state, timer, pulse flag and handles for one Material, plus the renderer slot
    /// it occupies.
    /// </summary>
    private class EffectMaterial
    {
        private enum State
        {
            InActive,
            Active,
            FadingIn,
            FadingOut
        }

        private Material        m_Material;
        private  State          m_State = State.InActive;
        private float           m_Timer = 0f;
        private bool            m_Pulsing = false;

        public List<int>        m_Handles = new List<int>();
        /// <summary>
        /// -1 means the material is not currently on the renderer; otherwise it is the slot index
        /// in the renderer's materials.
        /// </summary>
        public int              m_ActiveMaterialIndex = -1;

        private static readonly float FADE_DURATION = 0.45f;
        private static readonly float PULSE_DURATION = 1f;
        private static readonly float PULSE_SCALER = 2f;

        public EffectMaterial(Material material)
        {
            m_Material = material;
        }

        public Material GetMaterial()
        {
            return m_Material;
        }

        public int GetID()
        {
            if (m_Material == null)
            {
                return 0;
            }
            return m_Material.GetInstanceID();
        }

        public bool IsReadyForCleanUp()
        {
            return m_ActiveMaterialIndex >= 0 && m_State == State.InActive;
        }

        public bool IsReadyForRemoval()
        {
            return m_Handles.Count <= 0 && m_State == State.InActive;
        }

        public void FadeIn(Renderer targetRenderer)
        {
            if (m_ActiveMaterialIndex < 0)
            {
                return;
            }

            if (m_Material == null)
            {
                return;
            }

            if (m_State == State.Active || m_State == State.FadingIn)
            {
                return;
            }

            // Example: if the renderer's copy is at half the base alpha, the timer starts at 0.45
            // * 0.5 = 0.225, so the fade-in resumes from half rather than from zero.
            if (m_State == State.FadingOut)
            {
                // If we were fading out, blend our timer so it starts fading in at the same delta
                m_Timer = FADE_DURATION * Mathf.Clamp01(targetRenderer.materials[m_ActiveMaterialIndex].color.a / m_Material.color.a);
            }

            m_State = State.FadingIn;
            m_Pulsing = false;
        }

        public void FadeOut(Renderer targetRenderer)
        {
            if (m_ActiveMaterialIndex < 0)
            {
                return;
            }

            if (m_Material == null)
            {
                return;
            }

            if (m_State == State.InActive || m_State == State.FadingOut)
            {
                return;
            }

            // Example: at 80% of the base alpha the timer becomes 0.45 * 0.2 = 0.09, so the
            // fade-out resumes at 80%.
            if (m_State == State.FadingIn || m_Pulsing)
            {
                // If we were fading in, blend our timer so it starts fading out at the same delta
                m_Timer = FADE_DURATION * (1 - targetRenderer.materials[m_ActiveMaterialIndex].color.a / m_Material.color.a);
            }

            m_State = State.FadingOut;
            m_Pulsing = false;
        }

        /// <summary>
        /// FadeIn clears m_Pulsing, so the flag is set after it. Update checks the fading states
        /// first, so a pulse starting from inactive plays only once the fade-in completes.
        /// </summary>
        public void Pulse(Renderer targetRenderer)
        {
            if (m_ActiveMaterialIndex < 0)
            {
                Debug.LogError("StatusEffects.EffectMaterial.Pulse: Cannot pulse an unapplied material.");
                return;
            }

            if (m_State == State.InActive || m_State == State.FadingOut)
            {
                FadeIn(targetRenderer);
            }

            m_Pulsing = true;
        }

        /// <summary>
        /// Writes the colour into the renderer's material at the recorded slot and leaves the
        /// source Material untouched. It returns silently if the slot or either material is
        /// missing.
        /// </summary>
        public void Update(Renderer targetRenderer)
        {
            if (m_ActiveMaterialIndex < 0)
            {
                return;
            }

            if (m_ActiveMaterialIndex >= targetRenderer.materials.Length)
            {
                return;
            }

            Material materialToModify = targetRenderer.materials[m_ActiveMaterialIndex];

            if (materialToModify == null)
            {
                return;
            }

            if (m_Material == null)
            {
                return;
            }

            if (m_State == State.FadingIn)
            {
                m_Timer += Time.deltaTime;
                float delta = Mathf.Clamp01(m_Timer / FADE_DURATION);
                // Lerps from Util.NewColor(base, 0) to the base colour over FADE_DURATION, 0.45 s.
                materialToModify.color = Color.Lerp(Core.Util.NewColor(m_Material.color, 0f), m_Material.color, delta);

                // The timer resets on reaching Active so that a following pulse starts from zero.
                if (m_Timer > FADE_DURATION)
                {
                    m_State = State.Active;
                    m_Timer = 0f;
                }
            }
            else if (m_State == State.FadingOut)
            {
                m_Timer += Time.deltaTime;
                float delta = Mathf.Min(m_Timer / FADE_DURATION, 1f);
                materialToModify.color = Color.LerpUnclamped(m_Material.color, Core.Util.NewColor(m_Material.color, 0f), delta);

                if (m_Timer > FADE_DURATION)
                {
                    // Reaching InActive while still holding a slot makes IsReadyForCleanUp true,
                    // so the owner's Update strips the material.
                    m_State = State.InActive;
                    m_Timer = 0f;
                }
            }
            else if (m_Pulsing)
            {
                m_Timer += Time.deltaTime;
                // This is a triangle wave over PULSE_DURATION that peaks at the halfway point. At
                // 0.25 s, delta = 1 - |0.5 - 1| = 0.5, so the colour is halfway to base * 2. At
                // the peak every channel, alpha included, is doubled.
                float delta = 1f - Mathf.Abs(2f * Mathf.Clamp01(m_Timer / PULSE_DURATION) - 1f);
                materialToModify.color = Color.Lerp(m_Material.color, m_Material.color * PULSE_SCALER, delta);

                if (m_Timer > PULSE_DURATION)
                {
                    m_Pulsing = false;
                    m_Timer = 0f;
                }
            }          
        }
    }
}

/*
 * Runs a character's death and revival visuals. StartDeath marks the character dead, stops its
 * particles and status effects, and starts every fade and dissolve. Update advances the dissolves
 * each frame and, once the death timer passes mDeathFXDelay, spawns the death effect prefab once.
 * UndoDeath reverses the fades and dissolves and restores particles and shadows. IsDying reports
 * whether any of these is still running; CharManager.CleanUpPreviousWaves checks this before
 * destroying an enemy.
 */
using UnityEngine;
using Core;

public class DeathEffects2 : MonoBehaviour
{
    [System.Serializable]
    public class Fade
    {
        public FadeBehaviour.FadeTarget m_Target = new FadeBehaviour.FadeTarget(null, -1, FadeBehaviour.DEFAULT_FADE_SHADER);
        public FadeBehaviour.FadeDetails m_Details = new FadeBehaviour.FadeDetails(new Color(0f, 0f, 0f, 1f), new Color(0f, 0f, 0f, 0f), 0f, 1f, 1f);
    }

    [System.Serializable]
    public class Dissolve
    {
        [SerializeField]
        private Renderer m_Renderer;

        [SerializeField, FramesAttribute]
        private float m_Duration;

        [SerializeField, FramesAttribute]
        private float m_Delay;

        private bool m_IsDissolving = false;
        private bool m_Reverse = false;
        private float m_Timer = 0f;

        public bool IsDissolving()
        {
            return m_IsDissolving;
        }

        public float GetDuration()
        {
            return m_Duration;
        }

        public void StartDissolve(bool reverse)
        {
            m_IsDissolving = true;
            m_Reverse = reverse;
            m_Timer = 0f;
        }

        public void Update()
        {
            if(m_IsDissolving == false) return;
            m_Timer += Time.deltaTime;
            // Burn rises from 0 to 1 over m_Duration after m_Delay, or falls from 1 to 0 when
            // reversed. With delay 0.5 and duration 1, a timer of 1.0 gives 0.5 either way; before
            // the delay the value clamps to 0, or 1 when reversed. The last frame writes the
            // clamped end value before dissolving stops.
            float burn = Mathf.Clamp01((m_Timer - m_Delay) / m_Duration);
            if(m_Reverse) burn = 1f - burn;
            m_Renderer.material.SetFloat("_Burn", burn);
            if(m_Timer - m_Delay > m_Duration) m_IsDissolving = false;
        }
    }

    [SerializeField]
    public Fade[] m_Fades = new Fade[0];

    [SerializeField]
    public Dissolve[] m_Dissolves = new Dissolve[0];

    public GameObject mDeathFXPrefab;
    public Transform mDeathFXParent;
    public float mDeathFXDelay;

    bool mDead = false;
    GameObject mDeathFX;

    [Frames]
    float mDeathTimer = 0.0f;
    bool mTriggeredDeathFX = false;

    public bool IsDying()
    {
        // True while any fade or dissolve is running, or while any particle system under the
        // spawned death effect is playing. Until that effect exists, only fades and dissolves
        // count.
        bool anyFade = false;
        foreach(var fade in m_Fades)
        {
            if (fade.m_Target.IsFading())
            {
                anyFade = true;
                break;
            }
        }

        bool anyDissolve = false;
        foreach(var dissolve in m_Dissolves)
        {
            if (dissolve.IsDissolving())
            {
                anyDissolve = true;
                break;
            }
        }

        bool anyFX = false;

        if (mDeathFX != null)
        {
            foreach (var ps in mDeathFX.GetComponentsInChildren<ParticleSystem>())
            {
                if (ps.isPlaying)
                {
                    anyFX = true;
                    break;
                }
            }           
        }

        return anyFade || anyFX || anyDissolve;
    }

    public float CalculateDeathDuration()
    {
        // The result is the longest of three values: each fade's delay plus its two durations,
        // each dissolve's duration without its delay, and the current death effect's lifetime.
        float maxDuration = 0f;
        foreach(var fade in m_Fades)
        {
            maxDuration = Mathf.Max(maxDuration, fade.m_Details.GetDelay() + fade.m_Details.GetDuration1() + fade.m_Details.GetDuration2());
        }

        foreach(var dissolve in m_Dissolves)
        {
            maxDuration = Mathf.Max(maxDuration, dissolve.GetDuration());
        }

        return Mathf.Max(maxDuration, GameUtil.CalculateEffectLifetime(mDeathFX));
    }

    public bool IsDead()
    {
        return mDead;
    }

    public void StartDeath()
    {
        mDead = true;
        // Resetting the flag and timer lets Update spawn the death effect again after each new
        // death.
        mTriggeredDeathFX = false;
        mDeathTimer = 0.0f;
        Animator anim = GetComponent<Animator>();
        anim.SetBool("chargingUp", false);
        StatusEffects.ClearEffects(gameObject);
        foreach (var ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
        }

        for (int f = 0; f < m_Fades.Length; f++)
        {
            // A fade goes to black when the material's current grayscale is no brighter than the
            // end color's, within Util.EPSILON.
            bool toBlack = m_Fades[f].m_Target.GetMaterial().color.grayscale <= m_Fades[f].m_Details.GetEndColor().grayscale + Util.EPSILON;
            m_Fades[f].m_Target.StartFade(m_Fades[f].m_Details, true, toBlack);
        }

        foreach(var dissolve in m_Dissolves)
        {
            dissolve.StartDissolve(false);
        }
    }

    public void UndoDeath()
    {
        // mDeathTimer and mTriggeredDeathFX are left as they are; StartDeath resets them.
        mDead = false;
        Animator anim = GetComponent<Animator>();
        anim.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);
        anim.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF);
        if (mDeathFX != null)
        {
            Destroy(mDeathFX);
        }
        foreach (var ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.Play();
        }

        for (int f = 0; f < m_Fades.Length; f++)
        {
            var details = m_Fades[f].m_Target.InstantiateReverseFade(m_Fades[f].m_Details);
            m_Fades[f].m_Target.StartFade(details, true, false);
        }

        foreach(var dissolve in m_Dissolves)
        {
            dissolve.StartDissolve(true);
        }

        // Turns shadows back on, undoing TriggerDeathFX.
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (var r in renderers)
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }

    void TriggerDeathFX()
    {
        // The flag is set before the prefab check, so a missing prefab is not retried every frame.
        mTriggeredDeathFX = true;
        if (mDeathFXPrefab == null)
        {
            return;
        }

        if (mDeathFX != null)
        {
            Destroy(mDeathFX);
        }

        mDeathFX = Instantiate(mDeathFXPrefab) as GameObject;
        // The effect destroys itself after its computed lifetime; an earlier one is destroyed
        // immediately above.
        Destroy(mDeathFX, GameUtil.CalculateEffectLifetime(mDeathFX));

        if (mDeathFXParent != null)
        {
            mDeathFX.transform.position = mDeathFXParent.position;
        }
        else
        {
            mDeathFX.transform.position = this.transform.position;
        }

        mDeathFX.transform.rotation = this.transform.rotation;

        var Renderers = GetComponentsInChildren<Renderer>();
        foreach (var r in Renderers)
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    void Update()
    {
        // Dissolves advance even when not dead, so the reverse dissolve started by UndoDeath keeps
        // running after mDead is cleared.
        foreach(var dissolve in m_Dissolves)
        {
            dissolve.Update();
        }

        if (!mDead)
        {
            return;
        }

        if (!mTriggeredDeathFX)
        {
            // The delay counts from StartDeath in Time.deltaTime units.
            mDeathTimer += Time.deltaTime;
            if (mDeathTimer > mDeathFXDelay)
            {
                TriggerDeathFX();
            }
        }
    }
}

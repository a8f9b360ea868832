/*
 * Drives a two-stage boss model through a death into a second form and back again. StartDeath and
 * UndoDeath only set flags, reset timers and swap which Animator the BattleChar and
 * ActionStateHandler drive. Update does the visible work each frame: it burns or fades one
 * SkinnedMeshRenderer out while the other comes in, moves status effects across with
 * StatusEffects.TransferEffects, and deactivates the stage that has gone. A death or revive
 * particle prefab is spawned after its own delay and scheduled for destruction after its longest
 * particle lifetime.
 */
using UnityEngine;
using DG.Tweening;
using Core;

public class KoschaDeathHandler : MonoBehaviour
{
	public Animator         m_MainAnimator;
    public Animator			m_SecondStageAnimator;
    public SkinnedMeshRenderer   m_MainRenderer;
    public SkinnedMeshRenderer   m_SecondStageRenderer;
    public GameObject		m_DeathFXPrefab;
    public GameObject		m_ReviveFXPrefab;
	public Transform		m_DeathFXParent;
	public Transform		m_ReviveFXParent;
	public float			m_DeathFXDelay;
	public float			m_ReviveFXDelay;
    public float			m_BurnDuration = 2f;
    [Frames]
    public float			m_StageTwoIntroDelay;
    [Frames]
    public float			m_StageTwoOutroDelay;


	private BattleChar		m_BattleChar;
	private ActionStateHandler m_ActionStateHandler;
    private bool			m_Dead;
	private bool			m_Reviving;
	private GameObject		m_DeathFX;
	private GameObject		m_ReviveFX;
	private float			m_DeathTimer;
	private float			m_ReviveTimer;
    /// <summary>
    /// Starts at infinity so that both burn branches in Update stay idle, and IsDying reports no
    /// burn, until StartDeath or UndoDeath sets the timer to zero.
    /// </summary>
    private float			m_BurnTimer = Mathf.Infinity;
    private bool			m_TriggeredDeathFX;

    /// <summary>
    /// True while any particle system of the spawned death effect is still playing, or while a burn
    /// in either direction has not yet passed m_BurnDuration.
    /// </summary>
    public bool IsDying()
	{
		bool result = false;

        if (m_DeathFX != null)
        {
            foreach (ParticleSystem particleSystem in m_DeathFX.GetComponentsInChildren<ParticleSystem>())
            {
                result |= particleSystem.isPlaying;
            }
        }

        result |= m_BurnTimer <= m_BurnDuration;

		return result;
	}

    public bool IsDead()
    {
        return m_Dead;
    }

    /// <summary>
    /// Relies on the BattleChar and ActionStateHandler cached in Start, so it must not be called
    /// before Start has run. The second-stage model is not activated here; Update does that once
    /// the burn timer passes m_StageTwoIntroDelay.
    /// </summary>
    public void StartDeath()
    {
        m_Dead = true;
		m_TriggeredDeathFX = false;
        m_BurnTimer = 0f;
		m_DeathTimer = 0f;

        m_BattleChar.SetAnimator (m_SecondStageAnimator);
        m_ActionStateHandler.SetAnimator (m_SecondStageAnimator);
        StatusEffects.HideEffects(m_MainAnimator.gameObject);
        m_MainAnimator.SetBool("chargingUp", false);

		if (m_ReviveFX != null)
		{
			GameObject.Destroy(m_ReviveFX);
		}

        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Stop();
        }
    }

    /// <summary>
    /// Mirrors StartDeath. The main model is reactivated at once and burns back in. The second
    /// stage stays active until Update has faded it out over m_StageTwoOutroDelay and handed its
    /// status effects back. m_Reviving queues the revive effect.
    /// </summary>
    public void UndoDeath()
    {
		m_Reviving = true;
        m_Dead = false;
        m_BurnTimer = 0f;
        m_ReviveTimer = 0f;

        m_BattleChar.SetAnimator (m_MainAnimator);
        m_ActionStateHandler.SetAnimator (m_MainAnimator);
        StatusEffects.HideEffects(m_SecondStageAnimator.gameObject);
        m_MainAnimator.gameObject.SetActive(true);
        m_MainAnimator.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);
        m_MainAnimator.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF);
        m_SecondStageAnimator.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);

		if (m_DeathFX != null)
		{
			GameObject.Destroy(m_DeathFX);
		}

        // Restarts the particle systems in this hierarchy that StartDeath stopped.
        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Play();
        }
    }

    // Use this for initialization
    void Start()
    {
        m_BattleChar = GetComponentInParent<BattleChar>();
        m_ActionStateHandler = GetComponentInParent<ActionStateHandler>();
    }
	
	/// <summary>
	/// The flag is set before the prefab check so that a missing prefab does not make Update retry
	/// every frame. The sound plays only when a prefab exists. Any earlier instance is destroyed
	/// first, so only one exists at a time.
	/// </summary>
	private void TriggerDeathFX()
    {
        m_TriggeredDeathFX = true;

		if (m_DeathFXPrefab == null)
		{
			return;
		}

		if (m_DeathFX != null)
		{
			GameObject.Destroy(m_DeathFX);
        }

		Singleton<AudioManager>.Instance.PlaySoundAndForget("cx_vanish");

		m_DeathFX = GameObject.Instantiate(m_DeathFXPrefab) as GameObject;

		// The destroy delay is the largest startLifetime among the effect's particle systems: 1.2
		// s and 2.5 s give 2.5 s. With no particle systems the delay is 0.
		float maxLifetime = 0f;
		
		foreach (ParticleSystem particleSystem in m_DeathFX.GetComponentsInChildren<ParticleSystem>())
		{
			maxLifetime = Mathf.Max(particleSystem.startLifetime, maxLifetime);
		}

		GameObject.Destroy(m_DeathFX, maxLifetime);

		if (m_DeathFXParent != null)
		{
			m_DeathFX.transform.position = m_DeathFXParent.position;
		}
		else
		{
			m_DeathFX.transform.position = transform.position;
		}

		m_DeathFX.transform.rotation = transform.rotation;
	}

	private void TriggerReviveFX()
	{
		if (m_ReviveFXPrefab == null)
		{
			return;
		}

		if (m_ReviveFX != null)
		{
			GameObject.Destroy(m_ReviveFX);
		}

		m_ReviveFX = GameObject.Instantiate(m_ReviveFXPrefab) as GameObject;

        float maxLifetime = 0f;

        foreach (ParticleSystem particleSystem in m_ReviveFX.GetComponentsInChildren<ParticleSystem>())
        {
            maxLifetime = Mathf.Max(particleSystem.startLifetime, maxLifetime);
        }

        GameObject.Destroy(m_ReviveFX, maxLifetime);
		
		if (m_ReviveFXParent != null)
		{
			m_ReviveFX.transform.position = m_ReviveFXParent.position;
		}
		else
		{
			m_ReviveFX.transform.position = transform.position;
		}

        m_ReviveFX.transform.rotation = transform.rotation;
	}

    /// <summary>
    /// A delta of 1 means fully shown and 0 fully gone. Materials with a _Burn property get 1 -
    /// delta, so a delta of 0.25 writes _Burn 0.75. Other materials have their colour rebuilt
    /// through Util.NewColor with delta.
    /// </summary>
    private void BurnOrFade(SkinnedMeshRenderer skinnedMeshRenderer, float delta)
    {
        foreach (Material material in skinnedMeshRenderer.materials)
        {
            if (material.HasProperty("_Burn"))
            {
                material.SetFloat("_Burn", 1f - delta);
            }
            else
            {
                material.color = Util.NewColor(material.color, delta);
            }
        }
    }

    private void Update()
    {
        if (m_Dead && m_BurnTimer <= m_BurnDuration)
        {
			m_BurnTimer += Time.deltaTime;

            // Burn the first stage while blending in the second stage
            BurnOrFade(m_MainRenderer, 1f -  Mathf.Clamp01(m_BurnTimer / m_BurnDuration));
            BurnOrFade(m_SecondStageRenderer, Mathf.Clamp01((m_BurnTimer - m_StageTwoIntroDelay) / (m_BurnDuration - m_StageTwoIntroDelay)));

            // The activeSelf check makes the activation and the getBuff trigger happen once per
            // death.
            if (m_BurnTimer > m_StageTwoIntroDelay && !m_SecondStageAnimator.gameObject.activeSelf)
            {
                m_SecondStageAnimator.gameObject.SetActive(true);
                m_SecondStageAnimator.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF);
            }

            // This runs on the final frame of the burn only, because once the timer passes
            // m_BurnDuration the enclosing branch stops being entered.
            if (m_BurnTimer > m_BurnDuration)
            {
                StatusEffects.TransferEffects(m_MainAnimator.gameObject, m_SecondStageAnimator.gameObject);
                m_MainAnimator.gameObject.SetActive(false);
            }
        }
        // Undo death
        else if (!m_Dead && m_BurnTimer <= m_BurnDuration)
        {
            m_BurnTimer += Time.deltaTime;

            BurnOrFade(m_MainRenderer, Mathf.Clamp01(m_BurnTimer / m_BurnDuration));
            // The second stage fades over m_StageTwoOutroDelay rather than m_BurnDuration. Once
            // that delay has passed, effects move back to the main model and the second stage is
            // switched off, a single time thanks to the activeSelf check.
            BurnOrFade(m_SecondStageRenderer, 1f - Mathf.Clamp01(m_BurnTimer / m_StageTwoOutroDelay));

            if (m_BurnTimer > m_StageTwoOutroDelay && m_SecondStageAnimator.gameObject.activeSelf)
            {
                StatusEffects.TransferEffects(m_SecondStageAnimator.gameObject, m_MainAnimator.gameObject);
                m_SecondStageAnimator.gameObject.SetActive(false);
            }
        }

        // The death effect counts its own delay from StartDeath, independently of the burn timer.
        if (m_Dead && !m_TriggeredDeathFX)
        {
			m_DeathTimer += Time.deltaTime;

			if (m_DeathTimer > m_DeathFXDelay)
			{
                TriggerDeathFX();
			}
        }

		// Cleared once it fires, so the revive effect spawns a single time per UndoDeath.
		if (m_Reviving)
		{
			m_ReviveTimer += Time.deltaTime;

			if (m_ReviveTimer > m_ReviveFXDelay)
			{
				m_Reviving = false;

				TriggerReviveFX();
			}
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on a character. Times the states its animator plays and the events of the actions
/// (start, hits, projectiles) that the character casts or receives, for as long as the action
/// runs, and keeps the character's animation sounds on or off.
/// </summary>
public class ActionStateHandler : MonoBehaviour
{
	/*---------------------------------------------------------------------*
	 * Custom Types / Classes
	 *--------------------------------------------------------------------*/
	public enum ActionEvents { StartActionEvent, HitEvent, ProjectileEvent }

	/// <summary>
	/// How long a state of the animator (or an event of the running action) has been going on.
	/// </summary>
	public class StateEventTimer
	{
		public int m_NameHash;
		public string m_Name = string.Empty;
		/* seconds since the state or event began */
		public float m_Time;
		/* seconds into the state's animation, and its length (0 for an event) */
		public float m_AnimationTime;
		public float m_AnimationLength;

		public StateEventTimer(int nameHash, string name)
		{
			m_NameHash = nameHash;
			m_Name = name;
		}
	}

	/*---------------------------------------------------------------------*
	 * Private variables
	 *--------------------------------------------------------------------*/
	private Animator m_Animator;
	private StateEventTimer m_StateTimer;
	private List<StateEventTimer> m_EventTimers = new List<StateEventTimer>();
	/* characters targeted by the action this character is casting */
	private List<GameObject> m_ActionTargets = new List<GameObject>();

	/*---------------------------------------------------------------------*
	 * Action notifications (from ActionController)
	 *--------------------------------------------------------------------*/
	/// <summary>
	/// The caster starts an action on the targets: their event timers start afresh.
	/// </summary>
	public static void StartingAction(GameObject caster, List<GameObject> targets)
	{
		ActionStateHandler casterHandler = Find(caster);
		if(casterHandler != null)
		{
			casterHandler.m_EventTimers.Clear();
			casterHandler.m_ActionTargets.Clear();
			if(targets != null)
			{
				casterHandler.m_ActionTargets.AddRange(targets);
			}
		}

		if(targets != null)
		{
			foreach(GameObject target in targets)
			{
				ActionStateHandler targetHandler = Find(target);
				if(targetHandler != null && targetHandler != casterHandler)
				{
					targetHandler.m_EventTimers.Clear();
				}
			}
		}
	}

	/// <summary>
	/// An event of the caster's action: timed on the caster and, for a hit or a projectile, on the target.
	/// </summary>
	public static void ActionEvent(GameObject caster, GameObject target, string actionName, ActionEvents actionEvent)
	{
		string name = actionName + " " + actionEvent;

		ActionStateHandler casterHandler = Find(caster);
		if(casterHandler != null)
		{
			casterHandler.AddEventTimer(name);
		}

		if(actionEvent != ActionEvents.StartActionEvent)
		{
			ActionStateHandler targetHandler = Find(target);
			if(targetHandler != null && targetHandler != casterHandler)
			{
				targetHandler.AddEventTimer(name);
			}
		}
	}

	/// <summary>
	/// The caster's action is over: the event timers of the caster and its targets stop.
	/// </summary>
	public static void EndingAction(GameObject caster)
	{
		ActionStateHandler casterHandler = Find(caster);
		if(casterHandler == null)
		{
			return;
		}

		foreach(GameObject target in casterHandler.m_ActionTargets)
		{
			ActionStateHandler targetHandler = Find(target);
			if(targetHandler != null)
			{
				targetHandler.m_EventTimers.Clear();
			}
		}
		casterHandler.m_ActionTargets.Clear();
		casterHandler.m_EventTimers.Clear();
	}

	/*---------------------------------------------------------------------*
	 * Public functions
	 *--------------------------------------------------------------------*/
	/// <summary>
	/// Times the states of this animator from now on (a character that swaps its model).
	/// </summary>
	public void SetAnimator(Animator animator)
	{
		m_Animator = animator;
		m_StateTimer = null;
	}

	/// <summary>
	/// Turns the character's animation sounds on or off.
	/// </summary>
	public void SetSoundsEnabled(bool soundsEnabled)
	{
		foreach(AudioSource audioSource in GetComponentsInChildren<AudioSource>(true))
		{
			audioSource.mute = !soundsEnabled;
		}
	}

	/// <summary>
	/// The timers running now: the animator's current state, then the events of the running action.
	/// </summary>
	public List<StateEventTimer> GetActiveTimers()
	{
		List<StateEventTimer> timers = new List<StateEventTimer>(m_EventTimers.Count + 1);
		if(m_StateTimer != null)
		{
			timers.Add(m_StateTimer);
		}
		timers.AddRange(m_EventTimers);
		return timers;
	}

	/*---------------------------------------------------------------------*
	 * Core functions
	 *--------------------------------------------------------------------*/
	private void Awake()
	{
		if(m_Animator == null)
		{
			m_Animator = GetComponentInChildren<Animator>();
		}
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;

		if(m_Animator != null)
		{
			AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			if(m_StateTimer == null || m_StateTimer.m_NameHash != stateInfo.shortNameHash)
			{
				m_StateTimer = new StateEventTimer(stateInfo.shortNameHash, stateInfo.shortNameHash.ToString());
			}
			else
			{
				m_StateTimer.m_Time += deltaTime;
			}
			m_StateTimer.m_AnimationLength = stateInfo.length;
			m_StateTimer.m_AnimationTime = stateInfo.normalizedTime * stateInfo.length;
		}

		foreach(StateEventTimer timer in m_EventTimers)
		{
			timer.m_Time += deltaTime;
		}
	}

	private void AddEventTimer(string name)
	{
		m_EventTimers.Add(new StateEventTimer(Animator.StringToHash(name), name));
	}

	private static ActionStateHandler Find(GameObject character)
	{
		if(character == null)
		{
			return null;
		}
		return character.GetComponentInChildren<ActionStateHandler>();
	}
}

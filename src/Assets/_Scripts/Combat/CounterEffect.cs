/*
 * Lets the target answer attacks with a counter skill. Each attack records the attacker. At end of
 * turn the counter fires at that attacker, spends one stacksRequired and clears the attacker, and
 * the duration drops to zero once no uses remain. On clean-up the caster casts the end-counter
 * skill, looked up by effectID, on itself.
 */
using UnityEngine;
using System.Collections;

public class CounterEffect : Effect
{
	[Newtonsoft.Json.JsonIgnore]
	private BattleCharacter attacker;

	[Newtonsoft.Json.JsonIgnore]
	public GSSkill counterSkillStatic {
		get {
            if (this.sequenceID != null)
            {
                return GSStaticData<GSSkill>.ByID(sequenceID);
            }
            else
            {
                Debug.Log($"Counter effect {this.id} does not have a counter skill specified in sequenceID");
            }
			return null;
		}
	}

	/// <summary>
	/// Built once from counterSkillStatic and owned by the target character, then reused for every
	/// counter.
	/// </summary>
	private Skill _counterSkill;
	[Newtonsoft.Json.JsonIgnore]
	public Skill counterSkill {
		get {
            if (_counterSkill == null){
                _counterSkill = Skill.FromStaticSkill(this.counterSkillStatic, this.target.character, this.sourceSkill.skillIndex);
                _counterSkill.isCounter = true;
            }
			return _counterSkill;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public GSSkill endCounterSkillStatic {
		get {
			if (this.effectID != null)
            {
                return GSStaticData<GSSkill>.ByID(effectID);
            }
			else
			{
                Debug.Log($"Counter effect {this.id} does not have an end counter skill specified in effectID");
			}
			return null;
		}
	}

	private Skill _endCounterSkill;
	[Newtonsoft.Json.JsonIgnore]
	public Skill endCounterSkill {
		get {
			if(this._endCounterSkill == null)
				this._endCounterSkill = Skill.FromStaticSkill (this.endCounterSkillStatic, this.target.character, this.sourceSkill.skillIndex);
			
			return this._endCounterSkill;
		}
	}

	public override Effect sequenceEffect {
		get { return null; }
	}

	public float damageReduction {
		get { return this.statSourceFraction; }
	}

	public override float WaitForAttackedAction (BattleCharacter attacker, Skill skill, bool firstStack)
	{
		// Counter attacks are performed after all hits are resolved, not when the skill first hits (basically they're
		// end-of-turn actions)
		float wait = base.WaitForAttackedAction (attacker, skill, firstStack);
		// Hits from a counter skill are not recorded, so a counter against a counter does not
		// queue another round.
		if (!skill.isCounter) {
			this.attacker = attacker;
		}
		return wait;
	}

	public override IEnumerator PlayEndOfTurnAction (BattleCharacter activeCharacter)
	{
		// The error path only logs and yields a frame, then execution continues to the checks
		// below.
		if (this.counterSkill == null) {
			Debug.LogError (string.Format ("{0} is attempting to counter but has no counter skill", this.target.name));
			yield return null;
		}
	
		// Nothing fires if no attack was recorded since the last tick or no uses remain. For
		// example, stacksRequired 2 allows two counters before the duration is set to zero.
		if (this.attacker != null && stacksRequired > 0) {
			yield return BattleManager.Instance ().skillManager.startSkill (this.target, this.attacker, this.counterSkill, BattleManager.Instance ());
			stacksRequired--;
		}
		// Cleared on every tick, so a later turn counters only a fresh attack.
		this.attacker = null;

		if(stacksRequired <= 0)
			durationRemaining = 0;
	}

	public override IEnumerator PlayCleanUpAction ()
	{
		if (this.endCounterSkill == null) {
			Debug.LogError (string.Format ("{0} is attempting to end counter but has no end counter skill", this.target.name));
			yield return null;
		}

		// The caster is both the user and the target of the end-counter skill.
		yield return BattleManager.Instance ().skillManager.startSkill (this.caster, this.caster, this.endCounterSkill, BattleManager.Instance ());
	}
}

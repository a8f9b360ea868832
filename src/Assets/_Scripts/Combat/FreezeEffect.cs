using UnityEngine;

public class FreezeEffect : Effect
{

    public override bool rendersInactive
    {
        get { return true; }
    }

	public override void CleanUp (float delay = 0)
	{
		BattleChar bc = applyTo.GetComponent<BattleChar> ();
		bc.GetAnimator ().speed = 1f;
		base.CleanUp (delay);
	}

	/// <summary>
	/// Returns true for positive damage while active and shows "Freeze Broken!". Zero or negative
	/// damage, or an already cleaned-up freeze, returns false.
	/// </summary>
	public override bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, int hitNumber){
		// Ignore when the target is being killed by damage OT from self
		if (damageAmount <= 0f)
			return false;

        // If effect has been cleaned up earlier, stop.
        if (this.cleanedUp)
            return false;
		
		BattleChar bc = applyTo.GetComponent<BattleChar> ();
		BattleTextManager.StartWorldText (bc.GetFixedMidPoint (0f), "status", "Freeze Broken!", applyTo.GetBattleTextQueueID (hitNumber), hitNumber);

		return true;
	}

	/// <summary>
	/// Speed 0 pauses the animator. CleanUp sets it back to 1.
	/// </summary>
	protected override void ApplyBuffOrDebuff (int hitNumber)
	{
		BattleChar bc = applyTo.GetComponent<BattleChar> ();
		bc.GetAnimator ().speed = 0f;
		base.ApplyBuffOrDebuff (hitNumber);
	}
}

/*
 * Fires a stored effect when its holder dies. OnDeath takes targets from the source skill's target
 * type, including dead ones when the stored effect is a Revive. It then rolls every effect in the
 * built sequence for each target. Any success shows the skill activation and FX. Whenever targets
 * were found, the effect removes itself from the caster.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class LastGaspEffect : Effect
{
    public override bool SanityCheck()
    {
        if (string.IsNullOrEmpty(effectID))
        {
            Debug.LogError("LastGaspEffect \"{0}\" has no effect ID to proc");
            return false;
        }
        return true;
    }
        
    public void OnDeath() {
		if (string.IsNullOrEmpty (this.effectID)) {
			Debug.LogError ("effectID is empty for last gasp effect " + this.id);
			return;
		}

        GSEffect procStaticEffect = GSStaticData<GSEffect>.ByID(this.effectID);
        var staticEffect = GSStaticData<GSEffect>.ByID(this.effectID);
        bool isDeathless = (staticEffect.type == EffectType.Revive);
        var potentialTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(this.caster, this.sourceSkill.targetType, this.sourceSkill.numTargets == 1, targetsDead: isDeathless));
        // A numTargets of 0 keeps every candidate. For example, numTargets 2 with 4 candidates
        // keeps the first 2.
        var availableTargets = (this.sourceSkill.numTargets == 0) ? potentialTargets : potentialTargets.Take(this.sourceSkill.numTargets).ToList();

        if (availableTargets.Count == 0)
        {
            Debug.LogError("No targets found for last gasp effect " + this.id);
            return;
        }

		bool procced = false;

		foreach (BattleCharacter t in availableTargets)
		{
			// Each target gets its own freshly built sequence, and each effect in it rolls its
			// chance separately.
			List<Effect> effects = Effect.FromStaticEffect(GSStaticData<GSEffect>.ByID(this.effectID), this.sourceSkill, this.caster, t).sequence;

			foreach (Effect e in effects)
			{
				if (e.RollForChance ())
                {
					procced = true;
					e.Apply ();
				}
			}
		}

		if (procced) {
			BattleUIManager.Instance ().ShowSkillActivation (sourceSkill);
			InstantiateEffectFX (isVisibleOverride: true);
		}

		// Reached whether or not anything procced, so the effect fires at most once once targets
		// exist.
		this.caster.character.RemoveEffect (this);
	}

    protected override bool ShouldPlayFXAfterCleanUp()
    {
        return true;
    }
}

/*
 * On clean-up, fires the Death trigger on the first Animator in the effect FX, inactive children
 * included, and delays base clean-up by an extra 0.8. It logs an error when the FX or the animator
 * is missing.
 */
using UnityEngine;

public class MarkEffect : Effect
{
    private static readonly int ANIMATOR_TRIGGER_DEATH = Animator.StringToHash("Death");

	public override void CleanUp(float delay = 0.0f)
	{
		if (this.effectFXGameObject != null)
		{
            Animator animator = this.effectFXGameObject.GetComponentInChildren<Animator>(true);
            if (animator != null)
            {
                animator.SetTrigger(ANIMATOR_TRIGGER_DEATH);
            }
			else
			{
				Debug.LogError("MarkEffect.CleanUp: No animator exists on " + this.effectFXGameObject.name + ".", this.effectFXGameObject);
			}
		}
		else
		{
			Debug.LogError("MarkEffect.CleanUp: Effect FX object is null.");
		}

        base.CleanUp(delay + 0.8f);
    }
}

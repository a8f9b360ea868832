/*
 * Renders its holder inactive, spreads its factor over the duration, and plays a death animation
 * before cleanup.
 */
using UnityEngine;

public class TangleEffect : Effect
{

		public override bool rendersInactive
	{
		get
		{
			return true;
		}
}
	
	/// <summary>
	/// Duration 4 gives 0.25; a duration of 0 or less is clamped to 1.
	/// </summary>
	protected override float durationFactor { get { return 1.0f / (float)Mathf.Max(1, duration); } }

	public override void CleanUp( float delay = 0.0f )
	{
		if( effectFXGameObject != null ) {
			var animator = effectFXGameObject.GetComponentInChildren<Animator> ();
			if (animator != null) {
				animator.SetTrigger ("death");
			}
		}
		// The extra half second lets the death animation play.
		base.CleanUp ( delay + 0.5f );
	}
}

/*
 * Shows a strong or weak damage badge based on a damage multiplier. When a badge is shown, its
 * Spine intro animation plays and the loop animation is queued after it. Awake hides both badges.
 */
using Spine.Unity;
using UnityEngine;
using Core;

public class DMStrongWeakIndicators : MonoBehaviour {

	[SerializeField] GameObject m_StrongIndicator;
	[SerializeField] GameObject m_WeakIndicator;

	public void ShowBonusDamageEffect(float damgeModifier)
	{
		// Values within Util.EPSILON of 1 count as neither, so a multiplier of 1.5 shows only the
		// strong badge and 1.0 hides both.
		bool isStrong = damgeModifier > 1f + Util.EPSILON;
		bool isWeak = damgeModifier < 1f - Util.EPSILON;

		if (m_StrongIndicator != null)
		{
			m_StrongIndicator.SetActive(isStrong);

			if (m_StrongIndicator.activeSelf)
			{
				SkeletonGraphic skeleton = m_StrongIndicator.GetComponentInChildren<SkeletonGraphic>(true);
				if (skeleton != null && skeleton.AnimationState != null)
				{
					// The intro plays once on track 0 and the loop is queued behind it, so each
					// call restarts the animation while the badge is shown.
					skeleton.AnimationState.SetAnimation(0, "Green_In", false);
					skeleton.AnimationState.AddAnimation(0, "Green_Loop", true, 0f);
				}
			}
		}


		if (m_WeakIndicator != null)
		{
			m_WeakIndicator.SetActive(isWeak);

			if (m_WeakIndicator.activeSelf)
			{
				SkeletonGraphic skeleton = m_WeakIndicator.GetComponentInChildren<SkeletonGraphic>(true);
				if (skeleton != null && skeleton.AnimationState != null)
				{
					skeleton.AnimationState.SetAnimation(0, "Red_In", false);
					skeleton.AnimationState.AddAnimation(0, "Red_Loop", true, 0f);
				}
			}
		}
	}

	public void ClearBonusDamageEffects()
	{
		m_StrongIndicator.SetActive(false);
		m_WeakIndicator.SetActive(false);
	}

	void Awake()
	{
		ClearBonusDamageEffects();
	}
}

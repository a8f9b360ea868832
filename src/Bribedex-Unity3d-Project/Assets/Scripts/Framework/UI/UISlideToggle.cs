/*
 * Moves this object between two world positions. SetPosition jumps there instantly, while
 * SetTarget starts a 0.3-second DOTween move; passing none does nothing. Positions are world
 * space, not local.
 */
using UnityEngine;
using DG.Tweening;

public class UISlideToggle : MonoBehaviour {
	//This class is used to switch a gameobject between two positions.

	public Vector3 m_Pos1;
	public Vector3 m_Pos2;
	
	private slideTarget m_TargetPos = slideTarget.none;
	
	public enum slideTarget {
		none,
		to1,
		to2
	}
	
	public void SetPosition (slideTarget pos) {
		if (pos == slideTarget.to1) {
			transform.position = m_Pos1;
		}
		if (pos == slideTarget.to2) {
			transform.position = m_Pos2;
		}
	}

	public void SetTarget(slideTarget sTarget) {
		if (sTarget == slideTarget.to1) {
			transform.DOMove (m_Pos1, 0.3f);
		}
		if (sTarget == slideTarget.to2) {
			transform.DOMove (m_Pos2, 0.3f);
		}
	}
}

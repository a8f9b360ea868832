using UnityEngine;

namespace Core.UI
{
	/// <summary>
	/// Lines up the active child rects of its RectTransform in a row (or a column), on request.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class UILayout : MonoBehaviour
	{
		public bool m_Vertical;
		public float m_Spacing;

		/// <summary>
		/// Places the active children one after another from the left (or top) edge, m_Spacing apart,
		/// and sizes this rect along the line to hold them.
		/// </summary>
		public void ApplyLayout()
		{
			RectTransform rt = (RectTransform)transform;
			int axis = m_Vertical ? 1 : 0;

			float length = 0f;
			int count = 0;
			foreach (Transform child in transform)
			{
				RectTransform c = child as RectTransform;
				if (c != null && child.gameObject.activeSelf)
				{
					length += c.rect.size[axis] * c.localScale[axis];
					count++;
				}
			}
			length += Mathf.Max(0, count - 1) * m_Spacing;
			rt.SetSizeWithCurrentAnchors(m_Vertical ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal, length);

			Rect bounds = rt.rect;
			float offset = 0f;
			foreach (Transform child in transform)
			{
				RectTransform c = child as RectTransform;
				if (c == null || !child.gameObject.activeSelf)
				{
					continue;
				}
				float size = c.rect.size[axis] * c.localScale[axis];
				Vector3 position = c.localPosition;
				if (m_Vertical)
				{
					position.y = bounds.yMax - offset - size * (1f - c.pivot.y);
				}
				else
				{
					position.x = bounds.xMin + offset + size * c.pivot.x;
				}
				c.localPosition = position;
				offset += size + m_Spacing;
			}
		}
	}
}

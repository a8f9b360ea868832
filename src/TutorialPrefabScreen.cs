/*
 * Shows a tutorial prefab inside a UI panel. `Setup` loads it asynchronously, clears and unloads
 * the previous content, puts the new instance on the introTutorial layer, scales it to the panel's
 * screen width and sets the first caption. When the prefab holds a Spine skeleton, each animation
 * event advances to the next caption in the list, so captions follow the animation. `isLoading`
 * and `progress` expose the load state to callers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

public class TutorialPrefabScreen : MonoBehaviour
{
	public RectTransform m_PrefabParent;
	public Text m_Text;
	public GameObject m_TextBackground;

	public bool isLoading;
	public float progress;

	private List<string> m_TextList;
	private int m_TextIndex;

	public void Setup(string prefabName, float scale, List<string> text, float prefabTimescale)
	{
		m_TextIndex = 0;
		// Clearing the list makes Spine events from the previous skeleton change nothing while the
		// new prefab loads.
		m_TextList = null;

		isLoading = true;
		this.progress = 0f;

		Singleton<ABM>.Instance.GetPrefabAsync(prefabName,
			(GameObject prefab) => {

				RectTransform backgroundRect = m_TextBackground.GetComponent<RectTransform>();

				// Pins the caption background to the bottom edge across the full width and makes
				// it half transparent.
				backgroundRect.anchorMin = new Vector2(0, 0);
				backgroundRect.anchorMax = new Vector2(1, 0);
				backgroundRect.pivot = new Vector2(0.5f, 0f);
				Color c = m_TextBackground.GetComponent<Image>().color;
				c.a = 0.5f;
				m_TextBackground.GetComponent<Image>().color = c;

				// Materials are destroyed before their objects, because `Renderer.materials` hands
				// out per-renderer copies. `UnloadUnusedAssets` then frees what they referenced.
				UnloadTextures();

				foreach(Transform t in m_PrefabParent.transform)
					Destroy(t.gameObject);

				Resources.UnloadUnusedAssets();

				// By now the old content is gone, so a null prefab leaves the panel empty and
				// `isLoading` true.
				if (prefab == null)
				{
					Debug.LogError("TutorialPrefabScreen.Setup: Failed to instantiate prefab " + prefabName + ".");
					return;
				}

				GameObject p = GameObject.Instantiate(prefab) as GameObject;
				

				p.transform.ApplyRecursively(t => {
					t.gameObject.layer = LayerMask.NameToLayer("introTutorial");
				});

				p.transform.SetParent(m_PrefabParent.transform, false);
				
				Rect sizer = Core.Util.ScreenRectForRectTransform(m_PrefabParent);

				if (p.GetComponentInChildren<SpriteRenderer>() != null)
				{
					Rect gamer = ScreenRectForBounds(p.GetComponentInChildren<SpriteRenderer>().bounds, m_PrefabParent.GetComponentInParent<Canvas>());

					// If the panel is 800 pixels wide and the sprite projects to 400, the prefab
					// is scaled by 2 to fill the panel width.
					p.transform.localScale = p.transform.localScale *( sizer.width / gamer.width );


				} else if (p.GetComponentInChildren<ScreenBoundingBox>() != null)
				{
					Rect gamer = ScreenRectForBounds(p.GetComponentInChildren<ScreenBoundingBox>().CalculateBounds(), m_PrefabParent.GetComponentInParent<Canvas>());

					p.transform.localScale = p.transform.localScale * (sizer.width / gamer.width);
				}



				// if this is zooper - hide it first because it will get automatically triggered
				if (p.GetComponentInChildren<ZoopAnimation>() != null)
				{
					p.GetComponentInChildren<ZoopAnimation>().gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
					p.GetComponentInChildren<ZoopAnimation>().gameObject.SetActive(false);
					// Passing true is required because the object was just deactivated, and the
					// plain lookup skips inactive objects.
					ZoopAnimation.StartZoop(p.GetComponentsInChildren<ZoopAnimation>(true)[0].gameObject, true);
				}

				// An empty list gives an empty caption, which also hides the background.
				if (text.Count <= 0)
				{
					SetText(string.Empty);
				}
				else
				{
					SetText(text[0]);
				}

				SkeletonAnimation skele = p.GetComponentInChildren<SkeletonAnimation>();

				if (skele != null)
				{
					m_TextList = text;
					skele.state.Event += SpineTextEvent;
					// The skeleton plays at `prefabTimescale`, where 1 is normal speed.
					skele.timeScale = prefabTimescale;
				}
               
				this.isLoading = false;
			},
			(progress) =>
			{
				this.progress = progress;
			});
	}

	public void UnloadTextures()
	{
		// Only active renderers are found, because `GetComponentsInChildren` without true skips
		// inactive ones.
		foreach(var renderer in m_PrefabParent.GetComponentsInChildren<Renderer>())
		{
			foreach(var material in renderer.materials)
			{
				DestroyImmediate(material);
			}
		}
	}

	public void SpineTextEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		// Each event shows the entry at `m_TextIndex` and then advances. With texts A and B, the
		// first event shows A, the second shows B, and later events change nothing.
		if (m_TextList != null && m_TextIndex < m_TextList.Count)
		{
			SetText(m_TextList[m_TextIndex]);
			m_TextIndex++;
		}
	}

	public void SetText(string text)
	{
		m_Text.text = text;
		// An empty caption hides its background panel.
		m_TextBackground.SetActive(text != string.Empty);
	}


	// quick and dirty func stolen from stackoverflow
	Rect ScreenRectForBounds(Bounds bounds, Canvas canvas)
	{
		// The bounds' corners are projected through the canvas camera, and `min` holds the
		// projected max corner, so `min - max` gives a positive width. The midpoint of the two
		// points is passed as the rect position, and `Setup` reads only the width.
		Vector2 min = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, bounds.max);

		Vector2 max = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, bounds.min);

		return new Rect((min + max) / 2, min - max);
	}

}

/*
 * Loads a speech prefab asynchronously, replaces any children with one instance and fills its
 * first child Text. `isLoading` stays true until the callback finishes, and `SetText` needs that
 * callback to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeechCharacter : MonoBehaviour
{
	public bool isLoading;

	private Text m_Text;

	public void Setup(string prefabName, string text)
	{
		isLoading = true;

		Singleton<ABM>.Instance.GetPrefabAsync(prefabName,
			(GameObject prefab) => {

				foreach(Transform t in transform)
					Destroy(t.gameObject);

				GameObject p = GameObject.Instantiate(prefab) as GameObject;

				p.transform.SetParent(this.transform, false);
				m_Text = p.GetComponentInChildren<Text>();
				m_Text.text = text;
				isLoading = false;
			});
	}

	public void SetText(string text)
	{
		m_Text.text = text;
	}
}

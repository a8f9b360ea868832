/*
 * A help popup that fades its own CanvasGroup in and out on unscaled time. The close button is
 * wired to Hide in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class StatusEffectsHelpPopup : MonoBehaviour {

	public GameObject popup;
	public GameObject positiveGroup;
	public GameObject negativeGroup;
	public GameObject lightRow;
	public GameObject darkRow;

	public Button closeButton;

	void Awake ()
	{
		closeButton.onClick.AddListener (()=>{
			Hide ();
		});
	}

	/// <summary>
	/// Opens the popup: fades it in, also while the battle is paused
	/// </summary>
	public void Show ()
	{
		gameObject.SetActive(true);
		CanvasGroup cg = GetComponent<CanvasGroup>();
		cg.alpha = 0;
		cg.DOFade (1, 0.2f).SetUpdate(true);
	}

	public void Hide ()
	{
		CanvasGroup cg = GetComponent<CanvasGroup>();
		// The object is deactivated only once the fade-out has finished.
		cg.DOFade (0, 0.2f).SetUpdate(true).OnComplete (()=>{
			gameObject.SetActive(false);
		});
	}
}

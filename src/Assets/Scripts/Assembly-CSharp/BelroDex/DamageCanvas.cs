/*
 * Displays a damage label that turns to match the main camera each frame and shows plain or yellow
 * bonus text, then destroys itself three seconds after starting; while testMode is set it instead
 * restores its starting pose every three seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class DamageCanvas : MonoBehaviour {
	public Text textMesh;
	public bool testMode;
	Vector3 origScale;
	Vector3 origPosition;
	Vector3 origEulerAngles;

	// Use this for initialization
	IEnumerator Start () {
		// Store original values for testing
		origScale = transform.localScale;
		// Captured once so each test-mode pass can restore the starting pose.
		origPosition = transform.position;
		origEulerAngles = transform.eulerAngles;
		StartCoroutine(playAnimation());

		while(testMode){
			// See the damage animation playing correctly
			transform.localScale = origScale;
			transform.position = origPosition;
			transform.eulerAngles = origEulerAngles;
			transform.GetComponentInChildren<Text>().DOFade(1, 0);

			StartCoroutine(playAnimation());
			yield return new WaitForSeconds(3.0f);
		}
		// Reached only after testMode becomes false.
		Destroy(gameObject, 3.0f);
	}

	IEnumerator playAnimation(){
		yield return new WaitForEndOfFrame();
	}

	void Update(){
		// Always rotate to face the camera
		transform.rotation = Camera.main.transform.rotation;
	}

	public void setText(string txt, bool isCrit){
		if(isCrit){
			textMesh.text = "BONUS DAMAGE\n" + txt;
			textMesh.color = Color.yellow;
			// The non-crit branch leaves color and size unchanged.
			textMesh.fontSize = 4;
		}else{
			textMesh.text = txt;
		}
	}  
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the widgets of one help-list row and has no behaviour of its own.
/// </summary>
public class StatusEffectsHelpItem : MonoBehaviour {
	public SpriteSwapper icon;
	public Text title;
	public Text duration;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

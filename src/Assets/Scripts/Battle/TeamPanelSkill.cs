using UnityEngine;
using UnityEngine.UI;

public class TeamPanelSkill : MonoBehaviour {

	public Image icon;
	public Text displayName;
	public Text description;


	public void Setup (Skill skill)
	{
		// The icon keeps its previous sprite until the async load calls back. The texts are set
		// immediately.
		Singleton<ABM>.Instance.GetSpriteAsync(skill.img, (Sprite sprite)=>{
			icon.sprite = sprite;
		});

		displayName.text = skill.displayName;
		description.text = skill.description;
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

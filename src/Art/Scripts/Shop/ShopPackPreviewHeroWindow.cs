using UnityEngine;
using UnityEngine.UI;

public class ShopPackPreviewHeroWindow : HeroWindow
{
	public Text m_HeroNameText = null;
	public Text m_HeroRarityText = null;

	/// <summary>
	/// Loads the hero and sets the name and rarity.
	/// </summary>
	///<param name="character">The hero character to load.</param>
	public override void LoadHero(GSCharacter character)
	{
		base.LoadHero(character);

		// Name and rarity are upper-cased; the rarity text takes the character's rarity colour.
		m_HeroNameText.text		= character.name.ToUpper();
		m_HeroRarityText.color	= character.rarityColor;
		m_HeroRarityText.text	= character.rarityName.ToUpper();
	}
}

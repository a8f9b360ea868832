using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple character portrait which displays the character image and rarity frame.
/// </summary>
public class SimpleCharacterPortrait : MonoBehaviour
{
	public SpriteSwapper	m_CharacterImage	= null;
	public SpriteSwapper	m_RarityImage		= null;
	[SerializeField]
	private GameObject[]	m_GeneralSkin		= new GameObject[0];
	[SerializeField]
	private GameObject[]	m_LegendarySkin		= new GameObject[0];

	/// <summary>
	/// Returns the RectTransform for this portrait.
	/// </summary>
	public RectTransform GetRectTransform()
	{
		return transform as RectTransform;
	}

	/// <summary>
	/// Initializes this portrait with the specified character.
	/// </summary>
	/// <param name="character">The character to use with this character portrait</param>
	public void Initialize(GSCharacter character)
	{
		// A null character logs an error and leaves the previous sprites and skins in place.
		if (character == null)
		{
			Debug.LogError("SimpleCharacterPortrait.Initialize: Character is null.", null);
			return;
		}

		m_CharacterImage.SetSprite(character.image, false);
		m_RarityImage.SetSprite(character.rarityIcon, false);

		// Rarity 5 shows the legendary skin and hides the general one; every other rarity does the
		// reverse.
		bool showLegendaryBacking = (character.rarity == 5);

		foreach (GameObject generalRarityGameObject in m_GeneralSkin)
		{
			generalRarityGameObject.SetActive(!showLegendaryBacking);
		}

		foreach (GameObject legendaryRarityGameObject in m_LegendarySkin)
		{
			legendaryRarityGameObject.SetActive(showLegendaryBacking);
		}
	}
}

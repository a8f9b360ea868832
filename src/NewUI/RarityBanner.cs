/*
 * Tints a banner image with a character's rarity color and writes its rarity label in upper case,
 * for either of the two character types it accepts.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityBanner : MonoBehaviour
{
    [SerializeField] private Image m_BannerImage;
    [SerializeField] private Text m_RarityText;

    public void Initialize(GSCharacter character)
    {
        m_BannerImage.color = character.rarityColor;
        m_RarityText.text = character.rarityName.ToUpper();
    }

    public void Initialize(Character character)
    {
        m_BannerImage.color = character.rarityColor;
        m_RarityText.text = character.displayRarity.ToUpper();
    }
}

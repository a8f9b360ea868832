/*
 * Hero window for daily rewards. After the base hero loading, it writes the hero name and rarity
 * in upper case and tints the rarity text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardsHeroWindow : HeroWindow
{
    public Image m_ProgressBar;
    public Text m_ResetTimeText;
    public Text m_ProgressText;
    public Text m_HeroNameText;
    public Text m_HeroRarityText;

    public override void LoadHero(GSCharacter character)
    {
        base.LoadHero(character);

        m_HeroNameText.text = character.name.ToUpper();

        m_HeroRarityText.color = character.rarityColor;
        m_HeroRarityText.text = character.rarityName.ToUpper();
    }
}

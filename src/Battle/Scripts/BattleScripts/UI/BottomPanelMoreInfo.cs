/*
 * Fills a detail panel from one BattleCharacter. Portrait and affinity sprites load asynchronously
 * through ABM. Name, level and race text, health bar width, rank icons, strong and weak arrows and
 * HP text are set straight away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BottomPanelMoreInfo : MonoBehaviour
{
    public Image heroPiece;
    public Text displayName;
    public Text description;

    public Image affinityIcon;

    public RectTransform healthbar;

    public Image rank1;
    public Image rank2;
    public Image rank3;
    public Image rank4;
    public Image rank5;
    public Image rank6;

    public GameObject strongArrow;
    public GameObject weakArrow;

    public Text hpText;

    public void SetBattleCharacter(BattleCharacter battleCharacter, bool isStrong, bool isWeak)
    {
        // A null character leaves whatever the panel showed before untouched.
        if (battleCharacter == null)
        {
            return;
        }

        ABM abm = Singleton<ABM>.Instance;
        // The sprite is assigned in the callback, so the portrait may change after the rest of the
        // panel is filled.
        abm.GetSpriteAsync(battleCharacter.character.image,
            delegate (Sprite sprite)
            {
                heroPiece.sprite = sprite;
            }
        );

        displayName.text = battleCharacter.character.displayName + " " + battleCharacter.character.name;
        description.text = "LV " + battleCharacter.character.level + " " + battleCharacter.character.race;

        abm.GetSpriteAsync(battleCharacter.character.affinityImage,
            delegate (Sprite sprite)
            {
                affinityIcon.sprite = sprite;
            }
        );

        healthbar.anchorMax = new Vector2(battleCharacter.character.hp / battleCharacter.character.maxHP, 1.0f);

        List<Image> ranks = new List<Image>
        {
            rank1,
            rank2,
            rank3,
            rank4,
            rank5,
            rank6
        };

        // Rank icon i is shown when rank exceeds i, so rank 3 shows rank1 to rank3 and hides the
        // other three.
        for (int i = 0; i < ranks.Count; i++)
        {
            ranks[i].gameObject.SetActive(battleCharacter.character.rank > i);
        }

        strongArrow.SetActive(isStrong);
        weakArrow.SetActive(isWeak);

        hpText.text = battleCharacter.character.hp.ToString() + " / " + battleCharacter.character.maxHP.ToString();
    }
}

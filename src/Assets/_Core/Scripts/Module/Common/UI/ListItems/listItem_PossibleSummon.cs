/*
 * Shows one possible summon: a portrait of the character class and one rank icon for each point of
 * the character's rarity.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_PossibleSummon : MonoBehaviour
{
    [SerializeField]
    private SimpleCharacterPortrait imgAvatar;

    public Image[] m_RankIconImages = new Image[] { };

    private Color m_ActualRankColor = Color.yellow;

    private Color m_MaxRankColor = Color.grey;

    public void Setup(int classID)
    {
        GSCharacter character = GSCharacter.ByClassID(classID);

        imgAvatar.Initialize(character);
        
        int rank = character.rarity;

        // With rarity 3 and five icons, icons 0 to 2 show in yellow, while 3 and 4 are hidden and
        // set to grey.
        for (int i = 0; i < m_RankIconImages.Length; i++)
        {
            m_RankIconImages[i].gameObject.SetActive((i < rank));
            if (i < rank)
            {
                m_RankIconImages[i].color = m_ActualRankColor;
            }
            else
            {
                m_RankIconImages[i].color = m_MaxRankColor;
            }
        }
    }
}

/*
 * Shows one hero's experience result after a battle. Setup draws the bar with the new experience,
 * chooses between the level lock, the max-level label and the bar, and fills in the level and
 * power text. StartAnim then plays the animated gain and listens for level-ups. On each level-up,
 * LevelUp refreshes the level and power text and plays the effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_RewardUnit : MonoBehaviour
{
    [SerializeField]
    private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField]
    private Text m_TxtLvl;
    [SerializeField]
    private Text m_TxtExp;
    [SerializeField]
    private Text m_HeroPower;
    [SerializeField]
    private RankStars m_Stars;
    [SerializeField]
    private RewardXPBar m_ExpBar;
    [SerializeField]
    private RectTransform m_FXAnchor;
    [SerializeField]
    private GameObject m_LevelUpFX;
    [SerializeField]
    private GameObject mPrefabFXNumberCount;

    [SerializeField]
    private TooltipButton m_XPLock;
    [SerializeField]
    private GameObject m_MaxLevelLabel;

    private Character m_Character;
    private int m_CurrentUnitExp;
    private int m_newXp;
    private float m_ExpAnimationTimer = float.MaxValue;
    private float m_ExpAnimationDuration = 1f;

    public static listItem_RewardUnit Instantiate(Character c, int currXP, int newXP)
    {
        listItem_RewardUnit uri = Instantiate(Resources.Load<listItem_RewardUnit>("UI/ListItems/listItem_RewardUnit"));
        uri.Setup(c, currXP, newXP);
        return uri;
    }

    public void Setup(Character c, int currXP, int newXP)
    {
        m_Character = c;
        m_CharacterPortrait.Initialize(m_Character);
        
        m_ExpBar.ShowExp(m_Character, newXP);

        // The lock shows when the bar's level has reached the hero's cap but is below 60, and the
        // bar is greyed to match. With a cap of 30, the lock shows at level 30 but not at level
        // 60.
        m_XPLock.gameObject.SetActive(m_ExpBar.GetCurrentLevel() >= m_Character.maxLevel && m_ExpBar.GetCurrentLevel() < 60);
        m_ExpBar.GetComponent<UIDesaturater>().SetGreyscaled(m_XPLock.gameObject.activeSelf);

        // At level 60 or above, the max-level label replaces the bar entirely.
        m_MaxLevelLabel.SetActive(m_ExpBar.GetCurrentLevel() >= 60);
        m_ExpBar.gameObject.SetActive(!m_MaxLevelLabel.activeSelf);

        m_TxtLvl.text = "Lv " + m_ExpBar.GetCurrentLevel() + " / " + m_Character.maxLevel;

        if(m_HeroPower != null)
        {
            string color;
            // Power is computed from the bar's level and the hero's rarity, awakening, rank and
            // multiplier. It is then adjusted for display using awakening and pet.
            float pow = Character.Power(m_ExpBar.GetCurrentLevel(), m_Character.rarity, m_Character.awakenedLevel, m_Character.maxAwakeningLevel,
                                               m_Character.rank, m_Character.multiplier, out color);

			float showPow = Character.DisplayPower(pow, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.pet);

            m_HeroPower.text = Mathf.RoundToInt(showPow).ToString();
        }

        // Kept for StartAnim, which animates the gain toward this value.
        m_newXp = newXP;
    }

    public void StartAnim()
    {
        m_ExpBar.ShowExpGainAnimated(m_Character, m_newXp);
        // Each call adds another LevelUp subscription to the bar's event.
        m_ExpBar.OnLevelUp += LevelUp;
    }

    private void LevelUp(int newLvl)
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_character_levelup", false);
        m_LevelUpFX.gameObject.SetActive(true);

        // Level and power follow the level reported by the bar, using the same formula as Setup.
        m_TxtLvl.text = "Lv " + newLvl.ToString() + " / " + m_Character.maxLevel;

        string color;
        float pow = Character.Power(newLvl, m_Character.rarity, m_Character.awakenedLevel, m_Character.maxAwakeningLevel,
                                           m_Character.rank, m_Character.multiplier, out color);

        float showPow = Character.DisplayPower(pow, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.pet);
	
		m_HeroPower.text = Mathf.RoundToInt(showPow).ToString();
    }
}

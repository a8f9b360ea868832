/*
 * Displays the result card for a summoned hero: name, rarity, affinity icon, story and skills,
 * plus hero-piece progress toward the next rank for a duplicate. Setup runs for each summon and
 * resets the sections, closability and rank bar. Show, called later, makes the menu closable and
 * plays the zoom-in. SetMenuState chooses which of the info, duplicate and skill sections are
 * visible, and Update copies m_isClosable onto the close buttons every frame. Closing hands
 * control back to the parent summoner menu and hides the portal models, and after a summon of
 * rarity above 3 it may show a rating prompt once per session.
 */
using DB;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class subMenu_SummonResult : GameMenu
{
	#region Types

	private enum MenuState
	{
		hideAll,
		heroInfo,
		heroSkills,
		heroDuplicate
	}

	#endregion

	#region Inspector Variables

	[SerializeField]
	private Text m_TxtDescFront;

	[SerializeField]
	private Text m_TxtName;

	[SerializeField]
	private Text m_TxtBottom;

	[SerializeField]
	private Text m_Rarity2;

	[SerializeField]
	private Text txtHeroPieces;

	[SerializeField]
	private SpriteSwapper m_PropertyImage;

	[SerializeField]
	private GameObject m_DuplicateResultSection;

	[SerializeField]
	private GameObject m_SkillSection;

	[SerializeField]
	private GameObject m_HeroInfoBasicSection;

	[SerializeField] //hero has no previous hero duplicates (no rank)
	private GameObject m_NewBanner;

	[SerializeField]
	private Image m_RankBar;

	[SerializeField]
	private Image m_RarityBanner;

	[SerializeField]
	private GameObject m_MainBg;

	[SerializeField]
	private SummonerSkillBox[] m_SkillBoxes;

	[SerializeField]
	private Button m_BackgroupCloseButon;

	[SerializeField]
	private Button m_CloseButton;

	[SerializeField]
	private ZoopAnimation m_Zoop;

	#endregion

	#region Camera 
	/// <summary>
	/// Assigned by other code. Setup reads its summon duration and CloseMenu checks its summoning
	/// flag, so it must be set before either runs.
	/// </summary>
	[NonSerialized]
	public SummonPortalBehaviour m_SummonPortal;
	#endregion

    #region Misc

    /// <summary>
    /// Holds prompt state: whether a hero of rarity above 3 was summoned, and the highest-rarity
    /// such hero, whose rarity name forms the prompt title.
    /// </summary>
    private bool summonedEpicOrBetter = false;
    private Character lastSummonedCharacter;
    private string rateTitle = string.Empty;
    private bool m_isClosable = false;
    private bool m_activated = false;
    private bool m_newHero = false; 
	private float m_Duration = 0;
    /// <summary>
    /// Piece counts from the user's inventory. m_OldPieceCount starts at the count held before this
    /// summon's pieces and is stepped up by PerformHeroPieceIncrease.
    /// </summary>
    private int m_NewPieceCount = -1;
    private int m_OldPieceCount = 0;
    private CraftingDB.cRequirement m_RankupCraftReq;
	#endregion

	#region Functions


	/// <summary>
	/// Every section is hidden first, so each state turns on only what it needs. The NEW banner
	/// follows m_newHero rather than the state, so it also shows under hideAll.
	/// </summary>
	private void SetMenuState(MenuState ms)
	{
		this.m_DuplicateResultSection.SetActive(false);
		this.m_HeroInfoBasicSection.SetActive(false);
		this.m_SkillSection.SetActive(false);

		this.m_NewBanner.SetActive(this.m_newHero);

		switch (ms)
		{
			case MenuState.heroInfo:
				this.m_HeroInfoBasicSection.SetActive(true);
				break;

			case MenuState.heroDuplicate:
				this.m_HeroInfoBasicSection.SetActive(true);
				this.m_DuplicateResultSection.SetActive(true);
				break;

			case MenuState.heroSkills:
				ZoopAnimation.StartZoop(this.m_SkillSection.gameObject, true);
				break;
		}
	}

	public void Setup(Character c, bool duplicate, int heroPieceQuantity)
	{
        m_RankBar.fillAmount = 0f;

		SetMenuClosable(false);

		gameObject.SetActive(true);

        m_newHero = !duplicate;

        SetMenuState(MenuState.hideAll);

		m_MainBg.SetActive(false);
		
		m_activated = true;

		// Only rarity above 3 counts. The best such hero seen keeps the title, so a later
		// lower-rarity hero does not replace it.
		if (c.rarity > 3)
        {
            //determine if this is the best character we've summoned so far this session
            if(lastSummonedCharacter == null)
                lastSummonedCharacter = c;

            else if (lastSummonedCharacter != null && c.rarity > lastSummonedCharacter.rarity)
                lastSummonedCharacter = c;
            

            rateTitle = lastSummonedCharacter.rarityName.ToUpper() + " SUMMON!";
            summonedEpicOrBetter = true;
        }

        m_Rarity2.text = c.rarityName.ToUpper();
        m_RarityBanner.color = c.rarityColor;

        m_PropertyImage.SetSprite(ResourcePaths.PATH_PROPERTY_TYPE_ICONS + GSCharacter.ByClassID(c.classID).affinityImage);

		m_TxtName.text = c.displayName.ToUpper();
        m_TxtBottom.text = c.name.ToUpper();
        m_TxtDescFront.text = c.story;

        float heroImageX = -205.0f;
		
		//move the image to match up with short and long titles
		if (m_TxtName.text.Length <= 4)
            heroImageX = -127.0f;
        else if (m_TxtName.text.Length <= 6)
            heroImageX = -157.0f;
        else if (m_TxtName.text.Length <= 7)
            heroImageX = -184.7f;
        else if (m_TxtName.text.Length <= 8)
            heroImageX = -212.0f;
        else
            heroImageX = -272.0f;

        m_PropertyImage.GetComponent<RectTransform>().anchoredPosition = new Vector3(heroImageX, m_PropertyImage.GetComponent<RectTransform>().anchoredPosition.y);

        //setup skills
        SetupSkillsDisplay(c);

		if(duplicate)
		{
			// Duplicates get the portal's summon duration plus 1.6 seconds; new heroes plus 0.8
			// seconds.
			m_Duration = m_SummonPortal.m_SummonDuration + 1.6f;

			m_TxtDescFront.text = string.Empty;

			SetMenuState(MenuState.heroDuplicate);

			m_RankupCraftReq = ClassDB.GetRankupItem(c.classID, c.rank);

            // The piece display is filled only when the class has a rank-up requirement and the
            // user already holds that item; otherwise the label and bar keep their earlier values.
            if (m_RankupCraftReq != null && BlitzHelper.currentUser.items.ContainsKey(m_RankupCraftReq.reqKey))
            {
                m_NewPieceCount = BlitzHelper.currentUser.items[m_RankupCraftReq.reqKey];
                // The inventory already includes this summon's pieces, so they are subtracted to
                // start the count. Holding 12 after receiving 5 shows 7, and 7 / 20 fills the bar
                // to 35%.
                m_OldPieceCount = m_NewPieceCount - heroPieceQuantity;

                txtHeroPieces.text = m_OldPieceCount + " / " + m_RankupCraftReq.reqVal;

                float pct = (float)m_OldPieceCount / m_RankupCraftReq.reqVal;

                this.SetRankBarFill(Mathf.Clamp(pct, 0f, 1f));
            }
		}
		else
		{	
			m_Duration = m_SummonPortal.m_SummonDuration + 0.8f;

			SetMenuState(MenuState.heroInfo);
        }
	}

	/// <summary>
	/// Called once per piece to count up. It relies on m_RankupCraftReq set by a duplicate Setup,
	/// and the bar stays full once the count exceeds the requirement.
	/// </summary>
	public void PerformHeroPieceIncrease()
	{
		m_OldPieceCount++;
		
		txtHeroPieces.text = m_OldPieceCount + " / " + m_RankupCraftReq.reqVal;

        float pct = (float)m_OldPieceCount / m_RankupCraftReq.reqVal;

        this.SetRankBarFill(Mathf.Clamp(pct, 0f, 1f));
	}
	
    private void SetMenuClosable(bool b)
    {
        m_isClosable = b;
    }

    void Update()
    {
        // Polls m_isClosable every frame, so the close button and background button follow
        // SetMenuClosable without direct calls.
        if (this.m_CloseButton.gameObject.activeInHierarchy != m_isClosable)
        {
            this.m_CloseButton.gameObject.SetActive(this.m_isClosable);
        }
        m_BackgroupCloseButon.interactable = m_isClosable;
    }

	//send info to skillboxes
    //disable unused skillboxes
	private void SetupSkillsDisplay(Character c)
	{
        // Hides all boxes, then fills at most three from the character's skill groups in
        // dictionary order.
        int i = 0;
        for (; i < m_SkillBoxes.Length; i++)
        {
            m_SkillBoxes[i].gameObject.SetActive(false);
        }

        i = 0;
        foreach (var p in c.rawSkills.Values)
        {
            if (i >= m_SkillBoxes.Length)
                break;

            if (i >= 3) break;
            // Each group is sorted by awaken level, and the highest version the character has
            // reached is chosen, falling back to the lowest version if none is reached.
            p.Sort((GSSkill x, GSSkill y) => x.awakenLevel.CompareTo(y.awakenLevel)); 
            GSSkill gss = p.FindLast(x => x.awakenLevel <= c.awakenedLevel) ?? p[0];


            // A skill whose chosen version has awaken level above 1 is skipped without using a
            // box, so later groups move up.
            if(gss.awakenLevel > 1)
            {
                continue;
            }

            Skill s = Skill.FromStaticSkill(gss, c);

            m_SkillBoxes[i].gameObject.SetActive(true);
            m_SkillBoxes[i].Setup(s);

            ++i;
        }
    }

    public override void CloseMenu()
	{
        // Closing is refused while the portal is still summoning, and during the intro tutorial
        // before 5 checkpoints are cleared.
        if (m_SummonPortal.m_isSummoning == true)
        {
            return;
        }
        if(IntroTutorialManager.isTutorial && IntroTutorialManager.checkpointsCleared < 5)
        {
            Debug.LogWarning("CloseMenu is tutorial blocked!");
            return;
        }
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GetComponentInParent<menu_HeroSummoner>().ResultMenuClosed();
        m_SummonPortal.HideModels();

        // The rating prompt appears at most once per session, and the flag is cleared afterwards.
        if(!VillageManager.Instance.hasSeenRateUsThisSession && summonedEpicOrBetter)
        {
            VillageManager.Instance.hasSeenRateUsThisSession = true;

            ZendaTra.RateBox.Instance.Show( rateTitle, "Like Dark Moon?\nLet us know with a rating!", "RATE US!", "NOT NOW");

            summonedEpicOrBetter = false;
        }
    }
    

	public void Button_OpenSkills()
	{
        var skillActive = m_SkillSection.activeInHierarchy;
        // Toggles the skill view: if skills are showing, it returns to the info or duplicate view
        // depending on whether the hero is new.
        var menuState = m_newHero ? MenuState.heroInfo : MenuState.heroDuplicate;
        SetMenuState(skillActive ? menuState : MenuState.heroSkills);
	}

    public override void OnMenuClose()
    {
        GetComponentInParent<menu_HeroSummoner>().ResultMenuClosed();
        m_SummonPortal.HideModels();
    }
	
	private void SetRankBarFill(float pct)
	{
		m_RankBar.fillAmount = pct;
	}
    #endregion

    public void Show()
    {
        // Closing is enabled only here, after Setup disabled it.
        SetMenuClosable(true);
        ZoopAnimation.StartZoop(m_Zoop.gameObject, true);
    }
}

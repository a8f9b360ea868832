/*
 * Runs a boss intro sequence and is reached through a static instance set in Awake and cleared in
 * OnDestroy. For bosses whose class ID is in the table, SetupBoss loads and instantiates the intro
 * prefab and fills in the name panel. SetupIntro hands the boss to the controller and hides the
 * battle HUD. StartIntro starts the controller and lets Update run. Update shows the name plate
 * once its delay passes, and when the controller object is gone it restores the HUD and idle
 * breaks and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Timers;

public class IntroManager : MonoBehaviour
{

	public static readonly Dictionary<int, string> BOSS_INTRO_CONTROLLERS = new Dictionary<int, string>
	{
		{ 1001, "ReaverCleaver_Intro01" },
		{ 1002, "HoundMistress_Intro01" },
		{ 1003, "WyldTroll_Intro01" },
		{ 1004, "CorbieBrokenKing_Intro01" },
		{ 1005, "KoschaDeathless_Intro01" },
		{ 1006, "FrogKing_Intro01" },
		{ 1007, "RuneMother_Intro01" },
		{ 1009, "MirrorDrake_Intro01" },
		{ 1011, "ShardWhispers_Intro01" },
	};

	private static IntroManager s_Singleton = null;

	public static IntroManager Get()
	{
		return s_Singleton;
	}

	void OnDestroy()
	{
		s_Singleton = null;
	}

	public static bool IsPlaying()
	{
		// This is true from the moment the controller is loaded until it is destroyed, not only
		// while the intro runs.
		return s_Singleton != null && s_Singleton.m_IntroController != null;
	}

	public void SetupBoss( BattleCharacter boss )
	{
		if ( !BOSS_INTRO_CONTROLLERS.ContainsKey( boss.character.classID ) )
		{
			return;
		}

		LoadIntroController( boss.character.classID );
		m_Boss = boss.gameObject;

		GSCharacter bossCharacter = GSCharacter.ByClassID( boss.character.classID );

		if ( m_BossIntroPanel == null )
		{
			Debug.LogError( gameObject.name + "." + GetType().Name + ".SetupBoss: Boss intro panel is null." );
			return;
		}
			
		m_BossIntroPortrait.SetSprite( ResourcePaths.PATH_HERO_ICONS + bossCharacter.image, false );

		Text characterName = m_BossIntroPanel.GetComponentInChildren<Text>();
		if ( characterName != null )
		{
			characterName.text = bossCharacter.displayName;
		}
	}

	public void SetupIntro()
	{
		if ( m_Boss == null )
		{
			return;
		}
			
		m_IntroTimer = 0f;
		m_IntroActive = false;
		m_NamePlate = false;

		// When a test prefab is set, its instance replaces the controller loaded in SetupBoss.
		if ( m_IntroTestPrefab != null )
		{
			m_IntroController = Instantiate( m_IntroTestPrefab );
		}

		if ( m_IntroController == null )
		{
			return;
		}

		m_IntroController.Setup( m_Boss );

		// Idle breaks stay off until Update sees that the controller has been destroyed.
		IdleBreak.s_IdleBreaksOff = true;

		if ( m_BattleHUD != null )
		{
			m_BattleHUD.SetActive( false );
		}
	}

	public void StartIntro()
	{
		if ( m_IntroController == null )
		{
			return;
		}

		m_IntroController.StartIntro();
		m_IntroActive = true;
	}

	private void LoadIntroController( int classId )
	{
		string prefabPath = BOSS_INTRO_CONTROLLERS[ classId ];
		GameObject bossIntroPrefab = Singleton<ABM>.Instance.loadAsset<GameObject>( prefabPath );
		// A missing asset leaves m_IntroController unset, so SetupIntro and StartIntro return
		// early unless a test prefab is set.
		if(bossIntroPrefab == null)
		{
			return;
		}

		m_IntroController = Instantiate( bossIntroPrefab ).GetComponent<IntroController>();
	}

	void Awake()
	{
		s_Singleton = this;
	}

	void Update()
	{
		if ( !m_IntroActive )
		{
			return;
		}

		m_IntroTimer += Time.deltaTime;

		// A destroyed controller compares equal to null, which marks the end of the intro.
		if ( m_IntroController == null )
		{
			IdleBreak.s_IdleBreaksOff = false;

			if ( m_BattleHUD != null )
			{
				m_BattleHUD.SetActive( true );
			}

			m_BossIntroPanel.SetActive( false );
			m_IntroActive = false;
			return;
		}

		if ( !m_NamePlate &&
		     m_IntroTimer > m_IntroController.m_NamePlateDelay )
		{
			m_BossIntroPanel.SetActive( true );
			m_NamePlate = true;
		}
	}

	public GameObject m_BossIntroPanel;
	public SpriteSwapper m_BossIntroPortrait;
	public GameObject m_BattleHUD;

	[System.NonSerialized]
	public IntroController m_IntroTestPrefab;

	[System.NonSerialized]
	public GameObject m_Boss;

	private IntroController m_IntroController;

	private float m_IntroTimer;
	private bool m_IntroActive;
	private bool m_NamePlate;
}

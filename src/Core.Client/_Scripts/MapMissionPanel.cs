/*
 * Shows one mission entry in a map mission list, filled from the battle database. SetUp sets the
 * name and description, the hero-piece icon, lock state and difficulty highlight color, and adds
 * click listeners that report the index and play a sound. Update counts down the daily hero-piece
 * cooldown and plays an unlock effect once the most recent win stored in PlayerPrefs matches this
 * battle's needKey. That effect invokes the select button, locks scrolling, and after the effect's
 * lifetime unlocks the panel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapMissionPanel : MonoBehaviour
{
	public Text m_MissionName;

	public Button m_SelectButton;

	public SpriteSwapper m_HeroPieceImage;

	public GameObject m_FoundRewardsImage;

	public GameObject m_FoundRewardsText;

	public GameObject m_ChanceRewardsText;

	public Image m_LockImage;

	public ZoopAnimation m_SelectedImage;

	public Image m_Selected;

	public Image m_UnSelectedImage;

	public Text m_DescriptionText;

	public GameObject m_UnlockFX;

	public Canvas m_UnlockFXCanvas;

	private MapMissionPicker m_MissionPicker;

	private int m_MissionIndex;

	private int m_BattleID;

	private bool m_PlayingUnlockAnimation;

	private float m_UnlockDuration;

	private float m_Timer;

	/// <summary>
	/// Seconds left until the hero piece can drop again; -1 or any value of 0 or below means it is
	/// available now.
	/// </summary>
	[NonSerialized]
	public float m_DailyPieceResetTime = -1f;

	/// <summary>
	/// PlayerPrefs key that holds the needKey value of a recently won battle, or -1 when none is
	/// pending.
	/// </summary>
	public static readonly string RECENT_BATTLE_WIN_KEY = "BattleWinKey";

	public MapMissionPanel() : base()
	{
	}

	public virtual void SetUp(MapMissionPicker missionPicker, menu_Map.MapLocation.Mission mission, int index, Action<int> missionSelectAction)
	{
		this.m_MissionPicker = missionPicker;
		this.m_MissionIndex = index;
		this.m_BattleID = mission.m_BattleID;
		this.m_MissionName.text = mission.m_MissionName;
		this.m_SelectedImage.gameObject.SetActive(false);
		int resetTimestamp = DB.BattleDB.GetBattlePieceResetTime(mission.m_BattleID);
		this.m_DailyPieceResetTime = -1f;
		// A timestamp of 0 or less means no cooldown. Otherwise the remaining time is converted to
		// seconds, and a positive result greys the piece icon until Update counts it to zero.
		if (resetTimestamp > 0)
		{
			this.m_DailyPieceResetTime = DBTimeHelper.SecondsUntilTimestamp(resetTimestamp);
			if (this.m_DailyPieceResetTime > 0f)
			{
				this.m_HeroPieceImage.myImg.color = Color.grey;
			}
		}
		this.RefreshRewardIndicators();
		this.m_DescriptionText.text = mission.m_MissionDescription;
		int heroClassID = DB.ClassDB.GetRankupItemClass(DB.BattleDB.GetBattleHeroPieceID(mission.m_BattleID));
		GSCharacter hero = GSCharacter.ByClassID(heroClassID);
		if (hero != null)
		{
			string spritePath = ResourcePaths.PATH_HERO_ICONS + hero.image;
			this.m_HeroPieceImage.SetSprite(spritePath, false);
		}
		UnityAction selectAction = delegate
		{
			missionSelectAction(this.m_MissionIndex);
		};
		this.m_SelectButton.onClick.AddListener(selectAction);
		UnityAction soundAction = delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_MISSION);
		};
		this.m_SelectButton.onClick.AddListener(soundAction);
		// A battle waiting for its unlock effect is shown locked, so the lock is lifted visibly
		// when CleanUpUnlockAnimation calls SetUnlocked(true).
		this.SetUnlocked(DB.BattleDB.BattleIsUnlocked(mission.m_BattleID) && !this.UnlockSequenceReady());
		if (DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
		{
			this.m_UnSelectedImage.color = Color.black;
		}
		else
		{
			this.m_UnSelectedImage.color = Color.white;
		}
		// Difficulty 2 uses the doom color and 1 the hard color; any other value uses the easy
		// color.
		if (menu_Map.s_SelectedDifficulty == 2)
		{
			this.m_Selected.color = ColorConstants.difficultyDoom;
		}
		else if (menu_Map.s_SelectedDifficulty == 1)
		{
			this.m_Selected.color = ColorConstants.difficultyHard;
		}
		else
		{
			this.m_Selected.color = ColorConstants.difficultyEasy;
		}
	}

	public int GetIndex()
	{
		return this.m_MissionIndex;
	}

	public void PlayUnlockAnimation()
	{
		// The key is reset first so UnlockSequenceReady returns false and Update does not start
		// the effect again.
		PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1);
		// Invoke runs the listeners added in SetUp, selecting this mission and playing its sound,
		// even though the button is still non-interactable.
		this.m_SelectButton.onClick.Invoke();
		this.m_PlayingUnlockAnimation = true;
		// Sorting override lets the effect canvas draw above its siblings. Scrolling is disabled
		// so the effect stays in place.
		this.m_UnlockFXCanvas.overrideSorting = true;
		base.GetComponentInParent<ScrollRect>().enabled = false;
		this.m_UnlockFX.gameObject.SetActive(true);
		this.m_UnlockDuration = GameUtil.CalculateEffectLifetime(this.m_UnlockFX);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_area_unlock", false);
	}

	public void CleanUpUnlockAnimation()
	{
		this.m_PlayingUnlockAnimation = false;
		this.m_UnlockFXCanvas.overrideSorting = false;
		base.GetComponentInParent<ScrollRect>().enabled = true;
		this.m_UnlockFX.gameObject.SetActive(false);
		this.SetUnlocked(true);
	}

	private bool UnlockSequenceReady()
	{
		// Returns false when the battle is missing from the database; otherwise it is ready when
		// the stored key equals the battle's needKey.
		return DB.BattleDB.s_Battles.ContainsKey(this.m_BattleID) && PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1) == DB.BattleDB.s_Battles[this.m_BattleID].needKey;
	}

	private void SetUnlocked(bool unlocked)
	{
		if (unlocked)
		{
			this.m_SelectButton.interactable = true;
			this.m_LockImage.gameObject.SetActive(false);
			this.m_DescriptionText.gameObject.SetActive(true);
		}
		else
		{
			this.m_SelectButton.interactable = false;
			this.m_LockImage.gameObject.SetActive(true);
			this.m_DescriptionText.gameObject.SetActive(false);
		}
	}

	private void RefreshRewardIndicators()
	{
		if (this.m_FoundRewardsImage != null)
		{
			// While a cooldown is running the found-rewards image and text show; once it reaches 0
			// or below only the chance text shows.
			this.m_FoundRewardsImage.SetActive(this.m_DailyPieceResetTime > 0f);
		}
		if (this.m_FoundRewardsText != null)
		{
			this.m_FoundRewardsText.SetActive(this.m_DailyPieceResetTime > 0f);
		}
		if (this.m_ChanceRewardsText != null)
		{
			this.m_ChanceRewardsText.SetActive(this.m_DailyPieceResetTime <= 0f);
		}
	}

	private void Update()
	{
		// Countdowns and the unlock check pause during loading, fading or picker animation, so
		// cooldown time does not advance then.
		if (Singleton<LoadingManager>.Instance.IsLoading() || Singleton<LoadingManager>.Instance.isFading || this.m_MissionPicker.IsAnimating())
		{
			return;
		}
		if (this.m_DailyPieceResetTime > 0f)
		{
			this.m_DailyPieceResetTime -= Time.deltaTime;
			if (this.m_DailyPieceResetTime <= 0f)
			{
				this.m_HeroPieceImage.myImg.color = Color.white;
			}
		}
		this.RefreshRewardIndicators();
		// Waits while an island unlock sequence is playing, so the two effects do not run
		// together.
		if (!menu_Map.s_PlayingIslandUnlockSequence && this.UnlockSequenceReady())
		{
			this.PlayUnlockAnimation();
		}
		if (this.m_PlayingUnlockAnimation)
		{
			this.m_Timer += Time.deltaTime;
			if (this.m_Timer > this.m_UnlockDuration)
			{
				this.CleanUpUnlockAnimation();
			}
		}
	}
}

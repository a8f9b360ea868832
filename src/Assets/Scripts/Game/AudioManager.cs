/*
 * Drives the game's audio through MasterAudio and a Unity AudioMixer. SetGameState maps game
 * states and string params to mixer snapshots, music, ambience and voice-over, holding one handle
 * each for music, ambience and voice so the next transition can fade out the previous sound.
 * Update polls the time-scale manager each frame to play slow-motion stingers, pitch and duck
 * world effects, and restart village music. PlaySound, PlaySoundAndForget and the button and
 * status-effect helpers wrap MasterAudio calls, optionally adding a ground-type suffix set by
 * SetGroundType. LoadSoundGroup and UnloadSoundGroup reference-count dynamic sound groups, and the
 * volume setters store levels in PlayerPrefs as indexes into VOLUMES. Awake must find a
 * MasterAudio instance first; otherwise m_isInitialized stays false and the methods that check it
 * do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using DarkTonic.MasterAudio;

public class AudioManager : Singleton<AudioManager> 
{
	/// <summary>
	/// INTRO_BATTLE is set internally by SetGameState when a battle begins during an unfinished
	/// intro; passing it, LOADING or INTRO_BATTLE directly hits the no-op default branch.
	/// </summary>
	public enum GameState
	{
		STOP = 0,
		TEST,
		LOADING,		// the start
		INTRO,			// intro screen
		INTRO_BATTLE,	// intro level battle
		BATTLE,			// general battle settings
		BATTLE_WON,
		BATTLE_LOST,
		BATTLE_FLEE,
		VILLAGE,		// default village settings
		VILLAGE_SUMMONER,	// summoner screen
		VILLAGE_MAP, 	// story arc summary screen
	}
	
	/// <summary>
	/// Selects the suffix SetGroundType stores for ground-aware sounds; COUNT matches no case there
	/// and leaves the suffix unchanged.
	/// </summary>
	public enum GroundType
	{
		HARD = 0,
		DIRT = 1,
		COUNT = 2,
	}

	/// <summary>
	/// Mapped to UI sounds in PlayButtonSound, where NONE plays nothing.
	/// </summary>
	public enum ButtonType
	{
		NONE = 0,
		GENERIC,
		START_BATTLE,
		BACK,
		TABSWITCH,
		TOGGLE,
		SELECT_GENERIC,
		SELECT_MISSION,
		SELECT_SKILL,
		SELECT_HERO,
		SELECT_PET,
		SELECT_ENEMY,
		CONFIRM_DIALOGUE,
		NOTIFICATION,
	}
	
	/// <summary>
	/// Fade, in seconds, used when StopVoiceOver cuts off the current voice-over.
	/// </summary>
	private const float m_introSkipFadeTime = 0.5f;
	private const float m_backgroundAmbienceFadeTime = 1;

	private AudioMixer m_mixer = null;
	private bool m_isInitialized = false;
	private GameState m_gameState = GameState.STOP;
	/// <summary>
	/// Each transition fades the held sound before replacing the handle with the new one.
	/// </summary>
	private PlaySoundResult m_music = null;
	private PlaySoundResult m_ambience = null;
	private PlaySoundResult m_voiceover = null;
	/// <summary>
	/// Starts true, is cleared on every INTRO call and set again by intro_10 or the summon-note
	/// params; the BATTLE and VILLAGE branches depend on it.
	/// </summary>
	private bool m_isIntroComplete = true;
	/// <summary>
	/// Compared in SetGameState's duplicate check; nothing in this class assigns it, so it stays
	/// empty.
	/// </summary>
	private string m_gameStateParam = string.Empty;
	/// <summary>
	/// Lets each crossing of the slow-motion threshold play its stinger only once.
	/// </summary>
	private bool m_isSlomoActive = false;

	/// <summary>
	/// Per sound-group id, how many LoadSoundGroup calls are not yet matched by UnloadSoundGroup;
	/// the creator held in m_soundGroupReferences is destroyed when the count drops to zero.
	/// </summary>
	private Dictionary<string, int> m_soundGroupReferenceCount = new Dictionary<string, int>();
	private Dictionary<string, DynamicSoundGroupCreator> m_soundGroupReferences = new Dictionary<string, DynamicSoundGroupCreator>();

	/// <summary>
	/// Minimum unscaled seconds between restarts of village music in Update.
	/// </summary>
	const float m_villageMusicMinDelay = 180;
	/// <summary>
	/// Starts far in the past so the first village check passes at once: with unscaledTime 0, 0 -
	/// 180 = -180 is above -1000.
	/// </summary>
	private float m_lastVillageMusicTriggerTime = -1000;

	/// <summary>
	/// Mixer levels in decibels indexed by the stored volume level: 0 gives -106, shown as "Off",
	/// and 1 gives 0 dB, shown as "On"; VOLUMES.Length - 1 is therefore the top level.
	/// </summary>
	public static readonly float[] VOLUMES = new float[] { -106f, 0f };
	
	public static readonly string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";
	public static readonly string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";

	private static readonly string[] MUSIC_BUSES = new string[] { "music" };
	/// <summary>
	/// Paused and resumed together by PauseSFX and UnPauseSFX; the music bus is not listed, so
	/// music keeps playing.
	/// </summary>
	private static readonly string[] SFX_BUSES = new string[] { "ambience", "battle", "ui", "movement", "voice" };

	/// <summary>
	/// Appended to sound names when appendGroundType is set and the suffixed group exists.
	/// </summary>
	private string m_groundType = "_hard";

	/// <summary>
	/// Lets Awake detect and destroy later duplicates.
	/// </summary>
	private static AudioManager m_instance = null;

	/// <summary>
	/// Smoothed audio time scale written to the WorldSfxPitch mixer parameter.
	/// </summary>
	private float m_curTimeScale = 1;

	public void Awake()
	{
		// A second AudioManager, such as one placed in a newly loaded scene, destroys its own
		// GameObject so the persistent one keeps its handles and reference counts.
		if (m_instance != null && m_instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		
		m_instance = this;

		// Returning here leaves m_isInitialized false and m_mixer null.
		if (MasterAudio.Instance == null)
		{
			Debug.LogError("MasterAudio instance missing from scene. It has to be instantiated " +
				"before the first call to AudioManager. AUDIO SYSTEM DISABLED. If this is an " +
				"isolated debug/test scene, just drop a MasterAudio prefab instance in there (from AssetsBlitz/Audio).");
			return;
		}

		m_mixer = MasterAudio.GroupBuses[0].mixerChannel.audioMixer;
		// Unscaled update mode keeps snapshot transitions running at real speed while the game's
		// time scale is slowed or zero.
		m_mixer.updateMode = AudioMixerUpdateMode.UnscaledTime;

		DontDestroyOnLoad(this.gameObject);
		
		m_isInitialized = true;

		// start on black
		SetGameState(GameState.STOP);
	}

	/// <summary>
	/// Applies the stored volume levels once, after Awake has fetched the mixer.
	/// </summary>
	private void Start()
	{
		AdjustVolume();
	}
	
	private void Update() 
	{
		if (!m_isInitialized)
		{
			return;
		}

		// Village music is retriggered here rather than in SetGameState: at most once every 180
		// unscaled seconds, and never while a non-looping track is still playing, so a one-shot
		// track is not cut off.
		if (m_gameState == GameState.VILLAGE || m_gameState == GameState.VILLAGE_SUMMONER || m_gameState == GameState.VILLAGE_MAP)
		{
			if (m_lastVillageMusicTriggerTime < (Time.unscaledTime - m_villageMusicMinDelay) && !IsOneShotMusicPlaying())
			{
				TransitionToMusic("ms_village", 0);
				m_lastVillageMusicTriggerTime = Time.unscaledTime;
			}
		}

		if (Core.TimeScaleManager.Get() != null)
		{
			var activeScale = Core.TimeScaleManager.GetAudioTimeScale();
			// Slow motion counts as active at or below three quarters of the base scale, for
			// example an audio scale of 0.75 with base 1.
			if (activeScale <= Core.TimeScaleManager.GetBaseTimeScale() * 0.75f)
			{
				if (!m_isSlomoActive)
				{
					m_isSlomoActive = true;
					PlaySoundAndForget("ui_slomo_downer");
				}
			}
			else
			{
				if (m_isSlomoActive)
				{
					m_isSlomoActive = false;
					PlaySoundAndForget("ui_slomo_upper");
				}
			}
			
			// Exponential smoothing moves 20% toward the target each frame: going from 1 toward 2
			// it reads 1.2, 1.36, 1.488, so pitch glides instead of jumping, at a rate tied to
			// frame rate.
			m_curTimeScale = 0.8f * m_curTimeScale + 0.2f * activeScale;
			m_mixer.SetFloat("WorldSfxPitch", m_curTimeScale);
			
			// In battle, sped-up time lowers world effects by 6 dB per unit above 1, capped at -6
			// dB, so scale 1.5 gives -3 dB; in every other case the parameter goes back to 0 dB.
			if (m_curTimeScale > 1 && m_gameState == GameState.BATTLE)
			{
				m_mixer.SetFloat("WorldSfxVolume", -6 * Mathf.Min(m_curTimeScale - 1, 1));
			}
			else
			{
				m_mixer.SetFloat("WorldSfxVolume", 0);
			}
		}
	}

	/// <summary>
	/// True when the current music variation is playing or waiting on its delay and does not loop;
	/// Update uses it to hold back village music.
	/// </summary>
	private bool IsOneShotMusicPlaying()
	{
		return m_music != null
			&& m_music.ActingVariation != null 
				&& (m_music.ActingVariation.IsPlaying || m_music.ActingVariation.IsWaitingForDelay) && !m_music.ActingVariation.AudioLoops;
	}

	/// <summary>
	/// Fades out the held music over fadeOutTime, or over 0.1 s when it is negative (the default
	/// -1), then starts newId and keeps its handle for the next transition.
	/// </summary>
	private void TransitionToMusic(string newId, float fadeInTime, float fadeOutTime = -1)
	{
		if (m_music != null && m_music.ActingVariation != null)
		{
			if (fadeOutTime >= 0)
			{
				m_music.ActingVariation.FadeOutNow(fadeOutTime);
			}
			else
			{
				m_music.ActingVariation.FadeOutNow(0.1f);
			}
		}
		m_music = PlaySound(newId, fadeInTime);
	}

	/// <summary>
	/// Unlike TransitionToMusic, a negative fadeOutTime requests no fade on the previous ambience;
	/// only a non-negative value fades it out before newId starts.
	/// </summary>
	private void TransitionToAmbience(string newId, float fadeInTime, float fadeOutTime = -1)
	{
		if (m_ambience != null && m_ambience.ActingVariation != null)
		{
			if (fadeOutTime >= 0)
			{
				m_ambience.ActingVariation.FadeOutNow(fadeOutTime);
			}
		}

		m_ambience = PlaySound(newId, fadeInTime);
	}

	private void StopVoiceOver()
	{
		if (m_voiceover != null && m_voiceover.ActingVariation != null)
		{
			m_voiceover.ActingVariation.FadeOutNow(m_introSkipFadeTime);
		}
	}

	/// <summary>
	/// Fades any current voice-over first, so the handle only ever tracks the latest line.
	/// </summary>
	private void PlayVoiceOver(string newId)
	{
		StopVoiceOver ();
		m_voiceover = PlaySound (newId);
	}

	/// <summary>
	/// Applies audio for a state and optional param. A call is skipped only when both match
	/// m_gameState and m_gameStateParam; since the latter stays empty, repeated calls with a
	/// non-empty param such as "bossintro" go through. STOP, TEST, VILLAGE_SUMMONER, VILLAGE_MAP
	/// and the INTRO params intro_03, intro_04, intro_08, intro_09 and the summon notes leave
	/// m_gameState unchanged.
	/// </summary>
	public void SetGameState(GameState state, string param = "", bool isForcedTransition = false)
	{
		if (!m_isInitialized)
		{
			return;
		}

		if (state == m_gameState && param == m_gameStateParam)
		{
			return;
		}

		switch (state)
		{
			case GameState.STOP:
			{
				m_mixer.FindSnapshot("Loading").TransitionTo(0.5f);
			}
			break;
			
			case GameState.TEST:
			{
				m_mixer.FindSnapshot("Battle").TransitionTo(0.5f);
			}
			break;
			
			case GameState.INTRO:
			{
				// Any INTRO call reopens the intro. Only intro_10 and the summon-note params close
				// it, which decides BATTLE's intro path and whether VILLAGE applies.
				m_isIntroComplete = false;
				switch (param)
				{
					case "intro_01":
					{
						m_mixer.FindSnapshot("Intro").TransitionTo(0.5f);
						// A forced transition fades the previous ambience over 0.5 s; otherwise -1
						// sends no fade request.
						TransitionToAmbience("am_intro1", 0, isForcedTransition ? 0.5f : -1);
						TransitionToMusic("ms_intro1", 0);
						PlayVoiceOver("vo_intro1");

						m_gameState = GameState.INTRO;
					}
					break;

					case "intro_02":
					{
						m_mixer.FindSnapshot("Intro").TransitionTo(0.5f);
						TransitionToAmbience("am_intro2", 0, isForcedTransition ? 0.5f : -1);
						TransitionToMusic("ms_intro2", 0, isForcedTransition ? 0.5f : -1);
						PlayVoiceOver("vo_intro2");

						m_gameState = GameState.INTRO;
					}
					break;

					case "intro_03":
					{
						PlayVoiceOver("vo_intro3");
					}
					break;
					
					case "intro_04":
					{
						// Direct MasterAudio call at full volume with a 0.8 s delay, so it skips
						// PlaySound's initialization check and fade handling.
						MasterAudio.PlaySoundAndForget("am_intro2_scream", 1, null, 0.8f);
						PlayVoiceOver("vo_intro4");
					}
					break;
					
					case "intro_05":
					{
						m_mixer.FindSnapshot("Intro").TransitionTo(0.5f);
						TransitionToMusic("ms_intro_pre3", 0, 1);
						PlayVoiceOver("vo_intro5");

						m_gameState = GameState.INTRO;
					}
					break;

					case "intro_06":
					{
						m_mixer.FindSnapshot("Intro").TransitionTo(0.5f);
						TransitionToAmbience("am_intro3", 0, 1);
						TransitionToMusic("ms_intro3", 0, 3);
						PlayVoiceOver("vo_intro6");
						
						m_gameState = GameState.INTRO;
					}
					break;
					
					case "intro_07":
					{
						m_mixer.FindSnapshot("Intro").TransitionTo(0.5f);
						TransitionToAmbience("am_intro5", 0, isForcedTransition ? 0.5f : -1);
						TransitionToMusic("ms_intro4", 0, 1);
						PlayVoiceOver("vo_intro7");

						m_gameState = GameState.INTRO;
					}
					break;

					case "intro_08":
					{
						PlaySoundAndForget("am_intro4");
						PlayVoiceOver("vo_intro8");
					}
					break;
					
					case "intro_09":
					{
						// nop
					}
					break;
					
					case "intro_10":
					{
						m_mixer.FindSnapshot("Intro").TransitionTo(0.5f);
						TransitionToMusic("ms_intro5", 0, 1);
						StopVoiceOver();
						
						m_gameState = GameState.INTRO;
						m_isIntroComplete = true;
					}
					break;

					case "summonnote1":
					{
						MasterAudio.PlaySoundAndForget("ui_letter_appear");
						m_isIntroComplete = true;
					}
					break;

					case "summonnote2":
					{
						MasterAudio.PlaySoundAndForget("ui_letter_open");
						m_isIntroComplete = true;
					}
					break;

					default:
					{
						// nop
					}
					break;
				}
			}
			break;
			
			case GameState.BATTLE:
			{
				// A battle started during an unfinished intro becomes INTRO_BATTLE with its own
				// music. While in INTRO_BATTLE, further BATTLE calls do nothing until WON, LOST or
				// FLEE change the state.
				if (m_gameState == GameState.INTRO && !m_isIntroComplete)
				{
					m_mixer.FindSnapshot("BattleIntro").TransitionTo(0.5f);
					SetGroundType(GroundType.HARD);
					MasterAudio.PlaySoundAndForget("ms_firstbattle_start");
					TransitionToMusic("ms_firstbattle_loop", 0.15f, 0.5f);
					TransitionToAmbience("am_stormy", 1, 1);

					m_gameState = GameState.INTRO_BATTLE;
				}
				else if (m_gameState != GameState.INTRO_BATTLE)
				{
					// A plain BATTLE call, or one entering from another state, does the full
					// battle setup; a param while already in BATTLE only changes the music for the
					// boss sequence.
					if (param == string.Empty || m_gameState != GameState.BATTLE)
					{
						m_mixer.FindSnapshot("Battle").TransitionTo(0.5f);
						SetGroundType(GroundType.DIRT);
						TransitionToMusic("ms_battle", 0.1f, 0.5f);
						TransitionToAmbience("am_windy", 1, 1);
						
						m_gameState = GameState.BATTLE;
					}
					else if (param == "bossintro")
					{
						// stinger will start after silence
						if (m_music != null && m_music.ActingVariation != null)
						{
							m_music.ActingVariation.FadeOutNow(5);
						}
					}
					else if (param == "bossfight")
					{
						MasterAudio.PlaySoundAndForget("ms_firstbattle_start");
 						TransitionToMusic("ms_firstbattle_loop", 0.15f, 0.5f);
					}
				}
			}
			break;

			case GameState.BATTLE_WON:
			{
				// The first-battle loop outside INTRO_BATTLE can only have come from the
				// "bossfight" param, so the boss win track plays; otherwise the intro battle gets
				// its ending track and other battles get the win track.
				if (m_music != null && m_music.ActingVariation != null &&  m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop" && m_gameState != GameState.INTRO_BATTLE)
				{
					TransitionToMusic("ms_bossfight_win", 0, 0.5f);
				}
				else
				{
					TransitionToMusic(m_gameState == GameState.INTRO_BATTLE ? "ms_firstbattle_end" : "ms_battle_win", 0, 0.5f);
				}
				m_gameState = state;
			}
			break;
			
			case GameState.BATTLE_LOST:
			{
				if (m_music != null && m_music.ActingVariation != null && m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop" && m_gameState != GameState.INTRO_BATTLE)
				{
					TransitionToMusic("ms_bossfight_loose", 0, 0.5f);
				}
				else
				{
					// Outside the intro battle, losses cut the battle music faster, over 0.15 s
					// instead of 0.5 s.
					TransitionToMusic(m_gameState == GameState.INTRO_BATTLE ? "ms_firstbattle_end" : "ms_battle_loose", 0, 0.15f);
				}
				m_gameState = state;
			}
			break;

			case GameState.BATTLE_FLEE:
			{
				// Only the music fades, over 1 s; ambience keeps playing.
				if (m_music != null && m_music.ActingVariation != null)
				{
					m_music.ActingVariation.FadeOutNow(1);
				}
				m_gameState = state;
			}
			break;
			
			case GameState.VILLAGE:
			{
				// this got triggered before the intro completed somehow?
				if (m_isIntroComplete)
				{
					// Battle music fades over 1 s here; the village track itself starts later from
					// Update once m_gameState is VILLAGE. If the intro is incomplete, nothing here
					// runs and the state stays as it was.
					if (m_gameState == GameState.BATTLE && m_music != null && m_music.ActingVariation != null)
					{
						m_music.ActingVariation.FadeOutNow(1);
					}
					
					m_mixer.FindSnapshot("Village").TransitionTo(0.5f);
					
					TransitionToAmbience("am_village", 1.0f, 1);
					SetGroundType(GroundType.DIRT);
					m_gameState = GameState.VILLAGE;
				}
			}
			break;
			
			case GameState.VILLAGE_SUMMONER:
			{
				// nop
			}
			break;
			
			case GameState.VILLAGE_MAP:
			{
				// ms_intro5 is the Atlas theme - will loop
				if (param == "story")
				{
					TransitionToMusic("ms_intro5", 0, 1);
				}
				else
				{
					// Other params only restore the Village snapshot and leave the current music
					// alone.
					m_mixer.FindSnapshot("Village").TransitionTo(0.5f);
				}
			}
			break;

			default:
			{
				// nop
			}
			break;
		}
	}

	/// <summary>
	/// Only the stored suffix changes; sounds already playing keep their variant.
	/// </summary>
	public void SetGroundType(GroundType type)
	{
		if (!m_isInitialized)
		{
			return;
		}

		switch (type)
		{
			case GroundType.DIRT:
			{
				m_groundType = "_dirt";
			}
			break;
			
			case GroundType.HARD:
			{
				m_groundType = "_hard";
			}
			break;
		}
	}

	/// <summary>
	/// Plays name, or name plus the ground suffix when appendGroundType is set and that group
	/// exists, with the bare name as fallback. Before initialization it returns a new empty result
	/// rather than null.
	/// </summary>
	public PlaySoundResult PlaySound(string name, float fadeInTime = 0, bool appendGroundType = false)
	{
		if (!m_isInitialized)
		{
			return new PlaySoundResult();
		}

		PlaySoundResult playSoundResult = null;

		if (appendGroundType && MasterAudio.SoundGroupExists(name + m_groundType))
		{
			playSoundResult = MasterAudio.PlaySound(name + m_groundType);
		}
		else
		{
			playSoundResult = MasterAudio.PlaySound(name);
		}

		// for fading, store the original level, set it to min, then fade to original level
		var groupVolume = MasterAudio.GetGroupVolume (name);
		MasterAudio.FadeSoundGroupToVolume (name, 0, 0);
		MasterAudio.FadeSoundGroupToVolume (name, groupVolume, fadeInTime);

		return playSoundResult;
	}

	/// <summary>
	/// Fire-and-forget counterpart of PlaySound, with the same ground-suffix fallback but no fade
	/// and no handle.
	/// </summary>
	public void PlaySoundAndForget(string name, bool appendGroundType = false)
	{
		if (!m_isInitialized)
		{
			return;
		}

		if (appendGroundType && MasterAudio.SoundGroupExists(name + m_groundType))
		{
			MasterAudio.PlaySoundAndForget(name + m_groundType);
		}
		else
		{
			MasterAudio.PlaySoundAndForget(name);
		}
	}

	/// <summary>
	/// Several button types share one sound; BACK and CONFIRM_DIALOGUE, for example, both play the
	/// confirm-dialogue sound.
	/// </summary>
	public void PlayButtonSound(ButtonType buttonType)
	{
		if (!m_isInitialized)
		{
			return;
		}

		switch (buttonType)
		{
			case ButtonType.BACK:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_confirmdialogue");
			}
			break;
			
			case ButtonType.GENERIC:
			case ButtonType.START_BATTLE:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_attacktype");
			}
			break;

			case ButtonType.SELECT_SKILL:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_attacktype");
			}
			break;

			case ButtonType.TABSWITCH:
			case ButtonType.TOGGLE:
			case ButtonType.SELECT_GENERIC:
			case ButtonType.SELECT_MISSION:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_tabswitch");
			}
			break;

			case ButtonType.SELECT_HERO:
			case ButtonType.SELECT_PET:
			case ButtonType.SELECT_ENEMY:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_selectenemy");
			}
			break;

			case ButtonType.CONFIRM_DIALOGUE:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_confirmdialogue");
			}
			break;

			case ButtonType.NOTIFICATION:
			{
				MasterAudio.PlaySoundAndForget("ui_btn_selectenemy");
			}
			break;
			
			default:
			{
				// nop
			}
			break;
		}
	}

	/// <summary>
	/// Fades out this specific variation only if it is still playing.
	/// </summary>
	public void StopSound(PlaySoundResult playSoundResult, float fadeOutTime = 0)
	{
		if (!m_isInitialized)
		{
			return;
		}

		if (playSoundResult.ActingVariation != null && playSoundResult.ActingVariation.IsPlaying)
		{
			playSoundResult.ActingVariation.FadeOutNow (fadeOutTime);
		}
	}

	/// <summary>
	/// Acts on every playing instance of the named group: a positive fadeOutTime fades them all
	/// out, and zero or less stops them at once.
	/// </summary>
	public void StopSound(string name, float fadeOutTime = 0)
	{
		if (!m_isInitialized)
		{
			return;
		}

		if (fadeOutTime > 0)
		{
			MasterAudio.FadeOutAllOfSound(name, fadeOutTime);
		}
		else
		{
			MasterAudio.StopAllOfSound(name);
		}
	}

	/// <summary>
	/// Plays the entry sound for a status effect; types without a case stay silent.
	/// </summary>
	public void PlayStatusEffectIn (EffectType type)
	{
		switch (type) {
		case EffectType.Shield:
			PlaySoundAndForget ("fx_shield_passive");
			break;
		case EffectType.WyldShield:
			PlaySoundAndForget ("fx_shield_thorn_passive");
			break;
		case EffectType.Revive:
			PlaySoundAndForget ("fx_revive");
			break;
		case EffectType.Heal:
			PlaySoundAndForget ("fx_heal");
			break;
		case EffectType.Freeze:
			PlaySoundAndForget ("fx_freeze_passive");
			break;
		case EffectType.Buff:
			PlaySoundAndForget ("fx_buff_passive");
			break;
		case EffectType.Burning:
			PlaySoundAndForget ("fx_burning_passive");
			break;
		case EffectType.ChargeUp:
			PlaySoundAndForget ("fx_chargeup_passive");
			break;
		case EffectType.Cleanse:
			PlaySoundAndForget ("fx_cleanse");
			break;
		case EffectType.Regenerate:
			PlaySoundAndForget ("fx_regenerate_passive");
			break;
		case EffectType.Debuff:
			PlaySoundAndForget ("fx_debuff_passive");
			break;
		case EffectType.Mark:
			PlaySoundAndForget ("fx_mark_passive");
			break;
		case EffectType.Reflect:
			PlaySoundAndForget ("fx_reflect_passive");
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Only Debuff has an end sound; ChargeUp and all other types are silent.
	/// </summary>
	public void PlayStatusEffectOut (EffectType type)
	{
		switch (type) {
		case EffectType.ChargeUp:
			break;

		case EffectType.Debuff:
			PlaySoundAndForget ("fx_status_end");
			break;
			
		default:
			break;
		}
	}

	public void PlayStatusEffectFail (EffectType type)
	{
	}

	/// <summary>
	/// Registers a dynamic sound group under soundGroupId. The creator's flags are set even when
	/// audio is disabled, so its groups are created and removed only through this reference count
	/// and not by scene events.
	/// </summary>
	public void LoadSoundGroup(string soundGroupId, DynamicSoundGroupCreator soundGroupCreator, ActionStateHandler actionStateHandler)
	{
		// Don't destroy on load - we control deleting these manually
		if (soundGroupCreator != null)
		{
			// removeGroupsOnSceneChange only happens onLevelWasLoaded, so that wasn't cutting it
			// createOnAwake is false by default, ensuring that we only create this when we choose to
			soundGroupCreator.createOnAwake = false;
			soundGroupCreator.removeGroupsOnSceneChange = false;
		}

		if (!m_isInitialized)
		{
			return;
		}

		// Empty or "character" ids load nothing, leave the count untouched and switch off the
		// handler's sounds.
		if (soundGroupId == string.Empty || soundGroupId == "character")
		{
			// this can happen if dynamic load of sounds failed e.g. corrupt files 
			if (actionStateHandler != null)
			{
				actionStateHandler.SetSoundsEnabled(false);
			}
			return;
		}

		if (!m_soundGroupReferenceCount.ContainsKey(soundGroupId))
		{
			m_soundGroupReferenceCount[soundGroupId] = 0;
		}

		if (m_soundGroupReferenceCount[soundGroupId] == 0)
		{
			if (soundGroupCreator == null)
			{
				Debug.LogWarning("Character " + soundGroupId + " has no sound group");
			}
			else
			{
				// The first load reparents the creator under this persistent object so it survives
				// scene loads, records it and creates its groups.
				soundGroupCreator.gameObject.transform.SetParent(this.gameObject.transform);
				m_soundGroupReferences[soundGroupId] = soundGroupCreator;
				soundGroupCreator.CreateItems();
			}
		}
		else
		{
			// there's probably a better way to fix this curious refcount edge case
			if (soundGroupCreator != null)
			{
				// Later loads destroy the incoming creator's GameObject, and the one registered
				// first keeps serving the groups.
				Destroy(soundGroupCreator.gameObject);
			}
		}

		// The count rises even when the creator was null, so every load needs a matching
		// UnloadSoundGroup: two loads and one unload leave the groups in place.
		m_soundGroupReferenceCount[soundGroupId]++;
	}

	/// <summary>
	/// Decrements the count without going below zero, and records an unknown id at 0. At zero, the
	/// registered creator removes its groups and its GameObject is destroyed.
	/// </summary>
	public void UnloadSoundGroup(string soundGroupId)
	{
		if (!m_isInitialized)
		{
			return;
		}

		if (soundGroupId == string.Empty || soundGroupId == "character")
		{
			return;
		}

		if (m_soundGroupReferenceCount.ContainsKey(soundGroupId))
		{
			if (m_soundGroupReferenceCount[soundGroupId] > 0)
			{
				m_soundGroupReferenceCount[soundGroupId]--;
			}
		}
		else
		{
			m_soundGroupReferenceCount[soundGroupId] = 0;
		}

		if (m_soundGroupReferenceCount[soundGroupId] == 0 
			&& m_soundGroupReferences.ContainsKey(soundGroupId)
			&& m_soundGroupReferences[soundGroupId] != null)
		{
			m_soundGroupReferences[soundGroupId].RemoveItems();
			Destroy(m_soundGroupReferences[soundGroupId].gameObject);
		}
	}

	public void PauseSFX()
	{
		foreach (var busName in SFX_BUSES)
		{
			MasterAudio.PauseBus(busName);
		}
	}

	public void UnPauseSFX()
	{
		foreach (var busName in SFX_BUSES)
		{
			MasterAudio.UnpauseBus(busName);
		}
	}

	/// <summary>
	/// Saves the level, then reapplies both mixer volumes.
	/// </summary>
	public void SetSFXVolume(int level)
	{
		PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, level);
		PlayerPrefs.Save();
		
		AdjustVolume();
	}

	public void SetMusicVolume(int level)
	{
		PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, level);
		PlayerPrefs.Save();

		AdjustVolume();
	}

	/// <summary>
	/// True maps to the top level, 1 with two VOLUMES entries, and false maps to 0.
	/// </summary>
	public void SetMusicEnabled(bool enable)
	{
		SetMusicVolume(enable ? VOLUMES.Length - 1 : 0);
	}

	public void SetSFXEnabled(bool enable)
	{
		SetSFXVolume(enable ? VOLUMES.Length - 1 : 0);
	}

	/// <summary>
	/// Seeds both keys at the top level when either is missing, then clamps each stored level to
	/// the last VOLUMES index before setting the mixer parameter: a stored 5 becomes 1 and gives 0
	/// dB.
	/// </summary>
	private void AdjustVolume()
	{
		if (!PlayerPrefs.HasKey(GAME_SFXVOLUME_KEY) || !PlayerPrefs.HasKey(GAME_MUSICVOLUME_KEY))
		{
			PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1);
			PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1);
		}
		
		var sfxLevel = Mathf.Min(VOLUMES.Length - 1, PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1));
		Debug.Log("SFX Volume Level: " + sfxLevel);
		m_mixer.SetFloat("SfxVolume", VOLUMES[sfxLevel]);

		var musicLevel = Mathf.Min(VOLUMES.Length - 1, PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1));
		Debug.Log("Music Volume Level: " + musicLevel);
		m_mixer.SetFloat("MusicVolume", VOLUMES[musicLevel]);
	}

	/// <summary>
	/// Any level above 0 counts as enabled; a missing key defaults to the top level and so reads as
	/// enabled.
	/// </summary>
	public bool IsMusicEnabled()
	{
		return (PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY,VOLUMES.Length-1) > 0);
	}

	public bool IsSFXEnabled()
	{
		return (PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY,VOLUMES.Length-1) > 0);
	}

	/// <summary>
	/// The key is read without a default, so a missing key gives 0 and shows "Music Off".
	/// </summary>
	public string CurrentMusicLevel()
	{
		return string.Format("Music {0}", NameForVolumeLevel(PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY)));
	}

	public string CurrentSFXLevel()
	{
		return string.Format("SFX {0}", NameForVolumeLevel(PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY)));
	}

	/// <summary>
	/// Only levels 0 and 1, the two VOLUMES entries, have names; any other value shows "?".
	/// </summary>
	private string NameForVolumeLevel(int level)
	{
		switch (level)
		{
			case 0:
			{
				return "Off";
			}
			
			case 1:
			{
				return "On";
			}
			
			default:
			{
				return "?";
			}
		}
	}
}

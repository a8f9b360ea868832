/*
 * Drives the in-battle options menu: pause and resume, game speed, auto-battle, music and SFX
 * volume, the status-effect help, and fleeing. Start registers the instance as a static singleton,
 * so other code can query the auto-battle and cut-scene flags through static methods. When no
 * instance exists, those methods fall back to defaults. Start also wires every button and restores
 * the saved settings. OpenMenu pauses time, sound effects and dialogue, blocks target input and
 * hides the battle UI, and CloseMenu reverses each of those steps. Speed, auto-battle and
 * cut-scene choices are saved in PlayerPrefs under the keys below.
 */
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class menu_BattleOptions : MonoBehaviour
{
  public GameObject[] m_DevObjects;

  public BattleUIManager m_BattleUIManager;
  public Canvas m_StatusBarCanvas;

  public GameObject m_DevMenuPanel;

  public Button m_OpenMenuButton;
  public Image m_OpenMenuButtonIcon;
  public Button m_CloseMenuButton;
  public Button m_InfoButton;
  public Button m_QuitButton;
  public Button m_AutoBattleButton;
  public Image m_AutoBattleIcon;
  public Button m_GameSpeedButton;
  public Text m_GameSpeedText;
  public Button m_MusicButton;
  public Text m_MusicButtonTitle;
  public Button m_SFXButton;
  public Text m_SFXButtonTitle;
  public CanvasGroup m_Overlay;

  public Color m_ActiveMenuButtonColor;

  public GameObject[] m_HiddenButtons;

  public StatusEffectsHelpPopup statusEffectsHelpPopup;

  private bool m_AutoBattleOn = false;
  private int m_GameSpeedIndex = 0;
  private bool m_IsMenuOpen = false;

  public Button m_DEVCloseDebugOptionsButton;
  public Button m_DEVFleeButton;
  public Toggle m_DEVTestModeToggle;
  public Toggle m_DEVFullDamageBreakdownToggle;
  public Toggle m_DEVCutSceneToggle;

  private static readonly string CUT_SCENES_KEY = "BattleOptions_CutScenes";
  private static readonly string GAME_SPEED_KEY = "BattleOptions_GameSpeed";
  /// <summary>
  /// Public so that code outside this class can read the saved auto-battle flag directly.
  /// </summary>
  public static readonly string GAME_AUTOBATTLE_KEY = "BattleOptions_AutoBattle";

  /// <summary>
  /// Speed multipliers picked by m_GameSpeedIndex. The speed button cycles through them in order.
  /// </summary>
  private static readonly float[] GAME_SPEEDS = { 1f, 2f, 4f };

  private DebugFPSCounter m_FPSCounter;

  private bool m_CutScenesOn = true;

  /// <summary>
  /// Static, so the value lasts across scenes and instances. Only the dev toggle in Start changes
  /// it here.
  /// </summary>
  public static bool s_FullDamageBreakdownOn = false;

  private static menu_BattleOptions s_Singleton = null;
  /// <summary>
  /// Returns false when no menu instance is alive, for example before Start or after OnDestroy.
  /// </summary>
  public static bool IsAutoBattleOn()
  {
    if (s_Singleton == null)
    {
      return false;
    }
    return s_Singleton.m_AutoBattleOn;
  }

  /// <summary>
  /// Unlike auto-battle, cut scenes default to on when no menu instance exists.
  /// </summary>
  public static bool AreCutScenesOn()
  {
    if (s_Singleton == null)
    {
      return true;
    }
    return s_Singleton.m_CutScenesOn;
  }

  public void SetGraphicsTestMode(int mode)
  {
    if (mode < 1 || mode > 4)
    {
      return;
    }
  }

  public void ToggleCutScenes(bool on)
  {
    m_CutScenesOn = on;
    PlayerPrefs.SetInt(CUT_SCENES_KEY, m_CutScenesOn ? 1 : 0);
  }

  /// <summary>
  /// Updates the icon tint and the saved flag. Turning auto-battle on also tells BattleManager at
  /// once, so an instance must exist by then. That includes the call from Start when the saved flag
  /// is 1.
  /// </summary>
  public void ToggleAutoBattle(bool on)
  {
    m_AutoBattleOn = on;
    m_AutoBattleIcon.color = m_AutoBattleOn ? Color.cyan : Color.white;
    PlayerPrefs.SetInt(GAME_AUTOBATTLE_KEY, m_AutoBattleOn ? 1 : 0);

    if (on)
    {
      BattleManager.Instance().AutoBattleActivated();
    }
  }

  public void ChangeGameSpeed(int index)
  {
    // Indices out of range are ignored and leave the current speed unchanged.
    if (index < 0 || index >= GAME_SPEEDS.Length)
    {
      return;
    }

    m_GameSpeedIndex = index;
    TimeScaleManager.SetBaseTimeScale(GAME_SPEEDS[m_GameSpeedIndex]);
    PlayerPrefs.SetInt(GAME_SPEED_KEY, m_GameSpeedIndex);

    // For example, index 2 gives a base time scale of 4, the label "x4" and a cyan tint. Only
    // index 0 (x1) shows white.
    m_GameSpeedText.text = "x" + GAME_SPEEDS[index];
    m_GameSpeedText.color = m_GameSpeedIndex > 0 ? Color.cyan : Color.white;
  }

  public void ChangeMusicVolume(int index)
  {
    // Out-of-range indices are ignored, so no sound plays and nothing changes.
    if (index < 0 || index >= AudioManager.VOLUMES.Length)
    {
      return;
    }
      
    AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
    AudioManager.Instance.SetMusicVolume(index);

    m_MusicButtonTitle.text = AudioManager.Instance.CurrentMusicLevel();
  }

  public void ChangeSFXVolume(int index)
  {
    if (index < 0 || index >= AudioManager.VOLUMES.Length)
    {
      return;
    }
      
    AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
    AudioManager.Instance.SetSFXVolume(index);

    m_SFXButtonTitle.text = AudioManager.Instance.CurrentSFXLevel();
  }

  public void ShowInfo()
  {
    AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    statusEffectsHelpPopup.Show();
  }

  public void Flee()
  {
    AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    // Confirming sets the flee audio state and leaves at once. Cancelling reopens the menu through
    // OpenMenu, so the game stays paused.
    PopupManager.Instance().NewConfirmationPopup("Quit Battle", "Are you sure you want to quit the battle? You will lose the battle and all items you've collected.", "Quit", "Cancel", delegate
    {
      AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
      AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE_FLEE, string.Empty, false);
      this.FleeNoQuestionsAsked();
    }, delegate
    {
      AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
      this.OpenMenu();
    }, ColorConstants.buttonBlue, ColorConstants.buttonBlue);
  }

  public void FleeNoQuestionsAsked()
  {
    // force skip the ready to start popup on back to village
    if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved"))
    {
      PlayerPrefs.DeleteKey("BattleStartAuthenticationSaved");
    }

    // PlayerPrefs is cleared before the return to the village, so that step never sees the saved
    // key.
    m_BattleUIManager.ButtonBackToVillage();
  }

  void Start ()
  {
    if (m_DevObjects != null)
    {
      // Dev-only objects start hidden whenever the menu starts.
      for (int i = 0; i < m_DevObjects.Length; ++i)
      {
        m_DevObjects[i].SetActive(false);
      }
    }

    if (m_DevMenuPanel != null)
    {
      // The dev panel is destroyed and its reference cleared. Every later null check on
      // m_DevMenuPanel in Start, OpenMenu, CloseMenu and CloseDebugOptions therefore skips it.
      Destroy(m_DevMenuPanel);
      m_DevMenuPanel = null;
    }

    // Registering here is what lets the static IsAutoBattleOn and AreCutScenesOn read this
    // instance.
    s_Singleton = this;
    
    m_OpenMenuButton.onClick.AddListener(() => OnMenuButtonTapped());
    m_CloseMenuButton.onClick.AddListener(() => CloseMenu());
    m_InfoButton.onClick.AddListener(() =>
    {
    });

    m_QuitButton.onClick.AddListener(() => Flee());
    // The auto-battle button has two listeners: one flips the flag, the other plays the toggle
    // sound.
    m_AutoBattleButton.onClick.AddListener(() => ToggleAutoBattle(!m_AutoBattleOn));
    m_AutoBattleButton.onClick.AddListener(() =>
    {
      AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
    });

    m_GameSpeedButton.onClick.AddListener(() =>
    {
      AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
      // Moves to the next speed and wraps around. For example, from index 2, (2 + 1) % 3 gives 0,
      // which is back to x1.
      ChangeGameSpeed((m_GameSpeedIndex + 1) % GAME_SPEEDS.Length);
    });

    m_MusicButton.onClick.AddListener(() =>
    {
      // The next level comes from the index saved under AudioManager's music key, read as 0 if the
      // key is missing, plus one and wrapped by the VOLUMES length.
      ChangeMusicVolume((PlayerPrefs.GetInt(AudioManager.GAME_MUSICVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
    });

    m_SFXButton.onClick.AddListener(() =>
    {
      ChangeSFXVolume((PlayerPrefs.GetInt(AudioManager.GAME_SFXVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
    });

    m_SFXButtonTitle.text = AudioManager.Instance.CurrentSFXLevel();
    m_MusicButtonTitle.text = AudioManager.Instance.CurrentMusicLevel();

    m_InfoButton.onClick.AddListener(() => ShowInfo());

    if (m_DevMenuPanel != null)
    {
      m_DEVCloseDebugOptionsButton.onClick.AddListener(() => CloseDebugOptions());

      m_DEVFleeButton.onClick.AddListener(() => Flee());

      m_DEVCutSceneToggle.onValueChanged.AddListener((bool on) => ToggleCutScenes(on));
      m_DEVCutSceneToggle.isOn = PlayerPrefs.GetInt(CUT_SCENES_KEY, 1) == 1;

      m_DEVFullDamageBreakdownToggle.isOn = s_FullDamageBreakdownOn;
      m_DEVFullDamageBreakdownToggle.onValueChanged.AddListener((bool x) => s_FullDamageBreakdownOn = x);
    }

    // The saved speed index is only stored here and not applied. InitGameSpeed must be called to
    // set the time scale and the label.
    m_GameSpeedIndex = PlayerPrefs.GetInt(GAME_SPEED_KEY, 0);
    // Restoring auto-battle also calls ToggleAutoBattle's BattleManager hook when the saved flag
    // is 1.
    ToggleAutoBattle(PlayerPrefs.GetInt(GAME_AUTOBATTLE_KEY, 0) == 1);

    if (m_BattleUIManager == null)
    {
      // Falls back to a scene search when the field is not assigned in the inspector.
      m_BattleUIManager = FindObjectOfType<BattleUIManager>().GetComponent<BattleUIManager>();
    }

    m_Overlay.gameObject.SetActive(false);
    statusEffectsHelpPopup.gameObject.SetActive(false);

    // just to be safe, hide these no matter what
    foreach (GameObject button in m_HiddenButtons)
    {
      button.SetActive(false);
    }
  }

  public void InitGameSpeed()
  {
    ChangeGameSpeed(m_GameSpeedIndex);
  }


  public void OnMenuButtonTapped()
  {
    AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);

    if (m_IsMenuOpen)
    {
      CloseMenu();
    }
    else
    {
      OpenMenu();
    }
  }

  /// <summary>
  /// Restores the input and status-filter flags, so disabling the menu while it is open does not
  /// leave target selection blocked.
  /// </summary>
  void OnDisable()
  {
    TargetSelectionManager.s_AcceptInput = true;
    DMStatusBar.s_FilterStatusEffects = true;
  }

  /// <summary>
  /// Blocks target input and shows all status effects, raises the status bar canvas above other
  /// canvases, and pauses time, sound effects and dialogue. It then shows the overlay and hidden
  /// buttons and fades out the skill panels and bottom bar.
  /// </summary>
  public void OpenMenu()
  {
    TargetSelectionManager.s_AcceptInput = false;
    DMStatusBar.s_FilterStatusEffects = false;
    m_StatusBarCanvas.overrideSorting = true;

    TimeScaleManager.Get().Pause();
    AudioManager.Instance.PauseSFX();
    DialogueManager.Get().Hide();

    m_IsMenuOpen = true;

    if (m_DevMenuPanel != null)
    {
      m_DevMenuPanel.SetActive(true);
    }
    m_Overlay.gameObject.SetActive(true);

    // Tints the first Image found on the icon object or its children.
    m_OpenMenuButtonIcon.GetComponentInChildren<Image>().color = m_ActiveMenuButtonColor;

    foreach (GameObject button in m_HiddenButtons)
    {
      button.SetActive(true);
    }

    m_BattleUIManager.skillSelectionPanel.SetAlpha(0.0f);
    // Turning off raycast blocking stops taps from reaching the skill panel while it is invisible
    // behind the menu.
    m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
    m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup>().alpha = 0.0f;

    m_BattleUIManager.hideBottomBar();
  }

  /// <summary>
  /// Mirrors OpenMenu step by step. Time, sound effects and dialogue are resumed last, after the
  /// battle UI is visible again.
  /// </summary>
  public void CloseMenu()
  {
    TargetSelectionManager.s_AcceptInput = true;
    DMStatusBar.s_FilterStatusEffects = true;
    m_StatusBarCanvas.overrideSorting = false;

    m_IsMenuOpen = false;

    if (m_DevMenuPanel != null)
    {
      m_DevMenuPanel.SetActive(false);
    }
    m_Overlay.gameObject.SetActive(false);

    m_OpenMenuButtonIcon.GetComponentInChildren<Image>().color = Color.white;

    foreach (GameObject button in m_HiddenButtons)
    {
      button.SetActive(false);
    }

    m_BattleUIManager.skillSelectionPanel.SetAlpha(1.0f);
    m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
    m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup>().alpha = 1.0f;

    m_BattleUIManager.showBottomBar();

    TimeScaleManager.Get().UnPause();
    AudioManager.Instance.UnPauseSFX();
    DialogueManager.Get().UnHide();
  }

  public void CloseDebugOptions()
  {
    if (m_DevMenuPanel != null)
    {
      m_DevMenuPanel.SetActive(false);
    }
  }

  /// <summary>
  /// Clears the singleton, so the static queries fall back to their defaults instead of reading a
  /// destroyed instance.
  /// </summary>
  void OnDestroy()
  {
    s_Singleton = null;
  }
}

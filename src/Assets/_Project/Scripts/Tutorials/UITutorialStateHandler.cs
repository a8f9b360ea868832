/*
 * Lets the intro tutorial switch UI elements on and off by UIType, not by object reference. Static
 * sets record which types are enabled, disabled or glowing, and s_Handlers maps each type to the
 * handler that last checked in. SetEnabled changes the sets and can apply the change at once;
 * otherwise each handler's Update compares its button with the sets and calls SetInteractableState
 * only on a mismatch. Handlers do this only while IntroTutorialManager.isTutorial is true, and
 * once it is false they hide their glow and re-enable their button once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class UITutorialStateHandler : MonoBehaviour
{
	private bool checkedIn = false;

	public enum State { None, Enabled, Disabled }

    /// <summary>
    /// Unity stores these as integers in scenes and prefabs, so renumbering them would change which
    /// element each handler is assigned.
    /// </summary>
    public enum UIType
    {
        UNSET = 0,
        Village_ButtonShop = 1,
        Village_ButtonArena = 2,
        Village_ButtonGuild = 3,
        Village_ButtonSummon = 4,
        Village_ButtonSummonHitbox = 5,
        Village_ButtonHeroes = 6,
        Village_ButtonWorld = 7,
        Village_ButtonQuests = 8,
        Village_ButtonMail = 9,
        Village_ButtonOptions = 10,
        Village_TopUI = 11,
        Village_BottomUI = 12,
        Village_MenuMap = 13,
        Combat_Options = 14,
        Combat_HeroInfo = 15,
        HeroMenu_ProfileButton = 16,
        HeroMenu_StatsButton = 17,
        HeroMenu_SkillsButton = 18,
        HeroMenu_FriendsButton = 19,
        HeroMenu_PetsButton = 20,
        HeroMenu_UseExpButton = 21,
        Combat_DefeatScreen = 22,
        Back_Button = 23,
        Village_MapMissionSelect = 24,
        Village_MapHeroSelectFight = 25,
        Village_HeroRankupButton = 26,
        Village_PetUpgradeButton = 27,
        Village_PetListItemButton = 28,
        Village_PetEquipButton = 29,
        Arena_Fight = 30,
        Arena_MatchFoundFight = 31,
        HeroMenu_SkillListItem = 32,
        HeroMenu_SkillUpradeButton = 33,
        Village_MapHardMode = 34,
        Village_ButtonCollectQuest = 35,
        Village_MapPropertyButton = 36,
        Arena_NewOpponent = 37
    }

    [SerializeField] UnityEngine.UI.Button m_TutorialTargetButton;
	[SerializeField] Core.UI.ButtonBehaviour m_TutorialTargetButton2;
    [SerializeField] UIType m_UIType;
	[SerializeField] GameObject m_Glow;
    
    private UIDesaturater desaturator;

    public UIType MyUIType { get { return m_UIType; } }

    private static List<UIType> UIfullyHideWhenDisabled = new List<UIType>() { UIType.Combat_Options,
        UIType.Village_ButtonOptions,
        UIType.Combat_HeroInfo,
        UIType.Combat_DefeatScreen,
        UIType.HeroMenu_ProfileButton,
        UIType.HeroMenu_StatsButton,
        UIType.HeroMenu_SkillsButton,
        UIType.HeroMenu_FriendsButton,
        UIType.HeroMenu_PetsButton,
        UIType.HeroMenu_UseExpButton
    };

    /// <summary>
    /// Policy for types in neither set; only IsDisabled reads it, and OnEnable uses that for the
    /// first state.
    /// </summary>
    public static State s_DefaultState = State.None;
    private static HashSet<UIType> s_EnabledObjects = new HashSet<UIType>();
    private static HashSet<UIType> s_DisabledObjects = new HashSet<UIType>();
    private static HashSet<UIType> s_GlowingObjects = new HashSet<UIType>();

    /// <summary>
    /// One handler per type: a later handler of the same type replaces the earlier entry.
    /// </summary>
    private static Dictionary<UIType, UITutorialStateHandler> s_Handlers = new Dictionary<UIType, UITutorialStateHandler>();

    public static bool IsDisabled(UIType uiType)
    {
        // Example: with the default Disabled and only Village_ButtonShop enabled,
        // Village_ButtonArena counts as disabled; with None the result is always false.
        if (s_DefaultState == State.Enabled && s_DisabledObjects.Contains(uiType))
        {
            return true;
        }
        else if (s_DefaultState == State.Disabled && !s_EnabledObjects.Contains(uiType))
        {
            return true;
        }
        return false;
    }

    public static void SetGlowing(UIType uiType, bool enabled)
    {
        if (enabled)
        {
            s_GlowingObjects.Add(uiType);
        }
        else
        {
            s_GlowingObjects.Remove(uiType);
        }
    }

    public static void SetEnabled(UIType uiType, bool enabled, bool trySetActive)
    {
        // Moving the type between the two sets keeps them exclusive, so a type is never both
        // enabled and disabled.
        if (enabled)
        {
            s_EnabledObjects.Add(uiType);
            s_DisabledObjects.Remove(uiType);
        }
        else
        {
            s_EnabledObjects.Remove(uiType);
            s_DisabledObjects.Add(uiType);
        }
        // Without trySetActive, or with no registered handler, the change waits for that handler's
        // Update.
        if (trySetActive && s_Handlers.ContainsKey(uiType) && s_Handlers[uiType] != null)
        {
            SetInteractableState(uiType, s_Handlers[uiType], enabled);
        }
    }

    private static void SetInteractableState(UIType uiType, UITutorialStateHandler go, bool enabled)
    {
        // An attached PlayerLevelUnlock whose ShouldBeEnabled is false blocks enabling, while
        // disabling still goes through.
        if (go.GetComponent<PlayerLevelUnlock>() != null && enabled && !go.GetComponent<PlayerLevelUnlock>().ShouldBeEnabled())
            return;

        // A Unity Button's object is forced active and only its interactable flag changes; a
        // ButtonBehaviour's interactable flag changes with its object left as it is; with neither,
        // the whole object is shown or hidden.
        if (go != null && go.m_TutorialTargetButton != null)
        {
            go.gameObject.SetActive(true);
            go.m_TutorialTargetButton.interactable = enabled;
        }
        else if (go != null && go.m_TutorialTargetButton2 != null)
        {
            go.m_TutorialTargetButton2.interactable = enabled;
        }
        else if (go != null)
        {
            go.gameObject.SetActive(enabled);
        }

        // The greyscale follows the state, greyed while disabled.
        if (go.desaturator != null && go != null)
            go.desaturator.SetGreyscaled(!enabled);
    }

    public void SetUIType (UITutorialStateHandler.UIType uiType)
    {
        this.m_UIType = uiType;
    }
    
    public void InvokeClickTargetButton()
    {
        if (m_TutorialTargetButton != null)
        {
            m_TutorialTargetButton.onClick.Invoke();
        }
        else if (m_TutorialTargetButton2 != null)
        {
            m_TutorialTargetButton2.onClick.Invoke();
        }
    }

	private void CheckIn()
	{
		if (!s_Handlers.ContainsKey( m_UIType))
		{
			s_Handlers.Add(m_UIType, this);
		}
		else
		{
			s_Handlers[m_UIType] = this;
		}

		checkedIn = true;
	}

    private void OnEnable()
    {
        if (!IntroTutorialManager.isTutorial)
            return;
        // The desaturation component is added once per handler and reused on later enables.
        if (desaturator == null)
            desaturator = gameObject.AddComponent<UIDesaturater>();

        if (m_UIType == UIType.UNSET)
        {
            Debug.LogWarning("[UI STATE HANDLER] ui type not set! this gameobject is not being used: " + gameObject.name);
        }
		if (!checkedIn)
			 CheckIn();

		// The first state uses the default-state policy, whereas Update reacts only to the
		// explicit sets, so a type in neither set keeps what is applied here.
		if ((IsDisabled(m_UIType)))
		{
			SetInteractableState(m_UIType, this, false);
		}
		else
		{
			SetInteractableState(m_UIType, this, true);
		}
		// Runs Update at once so the glow and button match the sets without waiting for the next
		// frame.
		Update();
    }

    /// <summary>
    /// Makes the end-of-tutorial re-enable run only once per handler, so later interactable changes
    /// made elsewhere are left alone.
    /// </summary>
    bool tutEndEnableChecked = false;

	private void Update()
	{
        if (!IntroTutorialManager.isTutorial)
        {
            if (m_Glow != null && m_Glow.activeInHierarchy)
            {
                m_Glow.SetActive(false);
            }
            if (m_TutorialTargetButton != null)
            {
                if (!m_TutorialTargetButton.interactable && !tutEndEnableChecked)
                {
                    // Goes through SetInteractableState so the greyscale clears as well, unless a
                    // PlayerLevelUnlock blocks enabling.
                    SetInteractableState(m_UIType, this, true);
                    tutEndEnableChecked = true;
                }
            }
            else if (m_TutorialTargetButton2 != null)
            {
                if (!m_TutorialTargetButton2.interactable && !tutEndEnableChecked)
                {
                    SetInteractableState(m_UIType, this, true);
                    tutEndEnableChecked = true;
                }
            }
            return;
        }
        if (m_Glow != null)
        {
            m_Glow.SetActive(s_GlowingObjects.Contains(m_UIType));
        }

        if (m_TutorialTargetButton != null)
        {
            // Acting only on a mismatch avoids calling SetInteractableState every frame.
            if (s_DisabledObjects.Contains(m_UIType) && m_TutorialTargetButton.interactable)
            {
                SetInteractableState(m_UIType, this, false);
            }
            else if (s_EnabledObjects.Contains(m_UIType) && !m_TutorialTargetButton.interactable)
            {
                SetInteractableState(m_UIType, this, true);
            }
        }
		else if (m_TutorialTargetButton2 != null)
		{
			if (s_DisabledObjects.Contains(m_UIType) && m_TutorialTargetButton2.interactable)
			{
				SetInteractableState(m_UIType, this, false);
			}
			else if (s_EnabledObjects.Contains(m_UIType) && !m_TutorialTargetButton2.interactable)
			{
				SetInteractableState(m_UIType, this, true);
			}
		}
	}
}

/*
 * Extends the core FPS counter to keep separate statistics for each game state: loading screen, a
 * village menu, or a battle. LateUpdate detects the current state every frame. When the state
 * changes, StateChange stores a text summary of the state just left at the front of a list and
 * resets the base counter's fields. LogFPSTranscript writes the current summary followed by that
 * list to the log, and losing application focus triggers it. Awake keeps a single instance alive
 * across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public class DMDebugFPSCounter : Core.DebugFPSCounter {

	private static readonly VillageManager.MenuType[] MENUS = { VillageManager.MenuType.Menu_HeroCollection, VillageManager.MenuType.Menu_HeroGrid, VillageManager.MenuType.Menu_HeroSummoner, VillageManager.MenuType.Menu_Map,
	VillageManager.MenuType.Menu_Pvp, VillageManager.MenuType.Menu_PvpMatchFound, VillageManager.MenuType.Menu_Shop, VillageManager.MenuType.menu_PvpVersusMenu };

	private bool m_CurrentlyLoading;
	private bool m_CurrentlyInVillage;
	private bool m_CurrentlyInBattle;
	private VillageManager.MenuType m_CurrentMenu = VillageManager.MenuType.Menu_None;

    /// <summary>
    /// Newest entries are inserted at index 0. The 100 is only an initial capacity; entries are
    /// added and never removed.
    /// </summary>
    private List<string> m_DebugInformation = new List<string>(100);

    public void LogFPSTranscript()
	{
        // Add some leading information
        string overall = CurrentState();

        // The most recent changes appear at the top
        for (int i = 0; i < m_DebugInformation.Count; i++) {
            // The live state's summary comes first, then finished states from newest to oldest.
            overall += m_DebugInformation[i];
        }

		Debug.Log("FPS Transcript\n\r" + overall);
	}

    private void OnApplicationFocus(bool focused)
	{
        if (!focused) LogFPSTranscript();
	}

	private string CurrentState()
	{
        // Current state
        string state = string.Empty;
		// Loading takes priority over village, and village over battle; with no known state the
		// summary is empty.
		if (m_CurrentlyLoading)
		{
			state = "LoadingScreen";
		}
		else if (m_CurrentlyInVillage)
		{
			state = "Village." + m_CurrentMenu.ToString();
		}
		else if (m_CurrentlyInBattle)
		{
			state = "Battle." + BattleInitData.areaName + "." + BattleInitData.levelName;
		}
		// Don't track mystery states, we are probably in the middle of a transition.
		else
			return string.Empty;
		
		// Text
		return "\n\r State: " + state + 
               "\n\r   Time in state:" + m_TimeSinceStart.ToString("0.00") + 
               "\n\r   High: " + (1f / m_High).ToString("0") + 
               "\n\r   Low: " + (1f / m_Low).ToString("0") + 
               "\n\r   %Time spent above 5 FPS: " + ((m_TimeSpentAbove5FPS / m_TimeSinceStart) * 100f).ToString("00") +
               "\n\r   %Time spent above 10 FPS: " + ((m_TimeSpentAbove10FPS / m_TimeSinceStart) * 100f).ToString("00")+
               "\n\r   %Time spent above 15 FPS: " + ((m_TimeSpentAbove15FPS / m_TimeSinceStart) * 100f).ToString("00") +
               "\n\r   %Time spent above 30 FPS: " + ((m_TimeSpentAbove30FPS / m_TimeSinceStart) * 100f).ToString("00");
	}

	private void StateChange()
	{
        // Before any state has been detected, nothing is recorded and the counters are not reset.
        if (!m_CurrentlyLoading && !m_CurrentlyInVillage && !m_CurrentlyInBattle) return;

        // Save the detail
        m_DebugInformation.Insert(0, CurrentState());

        // Reset
        m_Low = 0.01f;
        // High and low are printed as reciprocals, so these reset values first show as 10 and 100.
        // Time percentages divide by time in state, e.g. 3 of 4 seconds above 30 FPS prints 75.
        m_High = 0.1f;
        m_TimeSinceStart = 0f;
        m_TimeSpentAbove5FPS = 0f;
        m_TimeSpentAbove10FPS = 0f;
		m_TimeSpentAbove15FPS = 0f;
		m_TimeSpentAbove30FPS = 0f;
    }
		
	private void LateUpdate()
	{
		// Once the loading screen has been destroyed you cannot check it.
		if (LoadingManager.Instance != null && LoadingManager.Instance.IsLoading())
		{
			// Entering loading records the previous state and clears the menu so the loading entry
			// carries no menu.
			if (!m_CurrentlyLoading)
			{
				StateChange();
				m_CurrentMenu = VillageManager.MenuType.Menu_None;
			}
			m_CurrentlyLoading = true;
			m_CurrentlyInVillage = false;
			m_CurrentlyInBattle = false;
		}
		else if (VillageManager.Instance != null)
		{
			VillageManager.MenuType menu = VillageManager.MenuType.Menu_None;
			// Every listed menu is checked and the last open one in the array wins; if none is
			// open the state is the village with Menu_None.
			for (int i = 0; i < MENUS.Length; ++i)
			{
				if (VillageManager.Instance.IsMenuOpen(MENUS[i]))
				{
					menu = MENUS[i];
				}
			}
			// Switching between village menus counts as a state change, so each menu gets its own
			// entry.
			if (!m_CurrentlyInVillage || m_CurrentMenu != menu)
			{
				StateChange();
				m_CurrentMenu = menu;
			}
			m_CurrentlyLoading = false;
			m_CurrentlyInVillage = true;
			m_CurrentlyInBattle = false;
		}
		// Battle needs to come after the village check since the battle instance stays around even when we have jumped out.
		else if (BattleManager.Instance() != null)
		{
			// Only the transition into battle records; staying in battle just keeps the flags.
			if (!m_CurrentlyInBattle)
			{
				StateChange();
				m_CurrentMenu = VillageManager.MenuType.Menu_None;
			}
			m_CurrentlyLoading = false;
			m_CurrentlyInVillage = false;
			m_CurrentlyInBattle = true;
		}
	}

    private void Awake() {
		// The search includes this object. When it is the only instance, it persists across scene
		// loads; a copy arriving with a later scene finds the persisted one and destroys its own
		// GameObject.
		DMDebugFPSCounter[] DupCheck = FindObjectsOfType<DMDebugFPSCounter>();
		
		if(DupCheck.Length == 1) {
			DontDestroyOnLoad(this.gameObject);
		}
		
		
		else {
			Destroy(this.gameObject);
		}
	
	}
}

/*
 * Drives an in-editor test scene where characters are placed into numbered tester slots and used
 * to preview actions, animator triggers, status effects and deaths. Start fills every dropdown,
 * restores earlier choices from PlayerPrefs and wires the UI listeners, and these listeners call
 * the private handlers from then on. The slot array m_Testers is shared state: its first ceil(n/2)
 * entries are allies and the rest are opponents, and the two active counts must match the filled
 * slots in each half. Changing any slot, map or boss flag goes through UpdateCharacterPositions,
 * and PlaySkill spawns an ActionController that uses the main tester as caster and targets the
 * recipient tester. Update replays the last skill when looping, and LateUpdate keeps the overhead
 * panels over each spawned character.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using System;

public class ActionTestManager : MonoBehaviour {
    /// <summary>
    /// Template entry for one selectable character. Entries in m_Characters are never spawned
    /// directly: SwitchCharacters clones one into a tester slot and stores the spawned scene object
    /// in m_ActiveCharacter.
    /// </summary>
    [System.Serializable]
    public class TestCharacter : System.IComparable
    {
        /// <summary>
        /// Clone does not copy m_Name, so a cloned slot entry always starts with an empty name.
        /// </summary>
        [HideInInspector]
        public string m_Name = string.Empty;
        public GameObject m_CharacterPrefab;
        public ActionController[] m_ActionPrefabs = new ActionController[0];
        public ACOverride m_OverridePrefab;
        /// <summary>
        /// Excluded from serialization because it only refers to the runtime instance created by
        /// SwitchCharacters.
        /// </summary>
        [System.NonSerialized]
        public GameObject m_ActiveCharacter;

        /// <summary>
        /// Copies the three prefab references. m_ActionPrefabs is an array, so the clone refers to
        /// the same array object as the template and does not get its own copy.
        /// </summary>
        public TestCharacter Clone() {
            return new TestCharacter() {
                m_CharacterPrefab = m_CharacterPrefab,
                m_OverridePrefab = m_OverridePrefab,
                m_ActionPrefabs = m_ActionPrefabs,
            };
        }

        /// <summary>
        /// Orders by the prefab's game object name. An argument that is not a TestCharacter throws
        /// InvalidCastException, and a null argument throws NullReferenceException when its prefab
        /// is read.
        /// </summary>
        public int CompareTo(object obj) {
            TestCharacter secondCharacter = (TestCharacter)obj;
            return m_CharacterPrefab.gameObject.name.CompareTo(secondCharacter.m_CharacterPrefab.gameObject.name);
        }
    }

    /// <summary>
    /// One status option. PlayStatus applies m_Material through StatusEffects when it is set, and
    /// spawns every non-null FX prefab at the main tester.
    /// </summary>
    [System.Serializable]
    public class TestStatus {
        public string m_Name = string.Empty;
        public Material m_Material;
        public GameObject[] m_FXPrefabs = new GameObject[0];
    }

    /// <summary>
    /// Set in Awake by the first instance only. Any later instance leaves the existing reference in
    /// place.
    /// </summary>
    private static ActionTestManager s_Singleton;

    /// <summary>
    /// PlayerPrefs keys used to restore selections between sessions. CHAR_KEY gets the slot index
    /// appended, so slot 2 is stored under "SelectedChar2".
    /// </summary>
    public static readonly string FORMATION_KEY = "SelectedFormation";
    public static readonly string CHAR_KEY = "SelectedChar";
    public static readonly string MAIN_TESTER_KEY = "MainTester";
    public static readonly string RECIPIENT_TESTER_KEY = "RecipientTester";
    public static readonly string OVERRIDE_TESTER_KEY = "OverrideTester";
    public static readonly string AUDIO_KEY = "Audio";
    public static readonly string VOLUME_KEY = "Volume";

    /// <summary>
    /// A character dropdown value v selects m_Characters[v - 1], and value 0 leaves the slot empty.
    /// </summary>
    [SerializeField]
    public TestCharacter[] m_Characters = new TestCharacter[0];
    [SerializeField]
    public TestStatus[] m_Statuses = new TestStatus[0];
    [SerializeField]
    public AudioClip[] m_AudioClips = new AudioClip[0];
    /// <summary>
    /// Indexed by tester slot in LateUpdate, so it needs at least one panel for each character
    /// dropdown.
    /// </summary>
    [SerializeField]
    public RectTransform[] m_OverheadPanels = new RectTransform[0];

    public Dropdown m_MapDropdown;
    public Toggle m_BossToggle;
    public Toggle m_AutoStartToggle;
    public Toggle m_LoopToggle;
    public Toggle m_OverrideToggle;
    public Button m_TriggerButtonDefault;
    public RectTransform m_TriggerSection;
    public Dropdown m_StatusDropdown;
    public Button m_ApplyButton;
    public Button m_PulseButton;
    public Button m_EndButton;
    public Dropdown m_AudioDropdown;
    public InputField m_Volume;
    public Scrollbar m_VolumeBar;
    /// <summary>
    /// The length of this array sets the number of tester slots. The selector toggles and death
    /// buttons are indexed by the same slot numbers.
    /// </summary>
    public Dropdown[] m_CharacterDropdowns = new Dropdown[0];
    public Toggle[] m_MainTesterSelector = new Toggle[0];
    public Toggle[] m_RecipientTesterSelector = new Toggle[0];
    public Toggle[] m_OverrideTesterSelector = new Toggle[0];
    public Button[] m_DeathButtons = new Button[0];
    public Button[] m_SkillButtons = new Button[0];
    public Dropdown m_EnvironmentDropdown;
    /// <summary>
    /// Environment dropdown value k loads m_Environments[k - 1], and value 0 shows
    /// m_DefaultEnvironment.
    /// </summary>
    public TestEnvironment[] m_Environments = new TestEnvironment[0];

    public Transform m_PlayerCharacterParent;
    public Transform m_OpponentCharacterParent;
    public Transform m_ControllerParent;
    public Transform m_StatusParent;

    public GameObject m_DefaultEnvironment;

    private FormationSettings m_FormationSettings;
    private CameraOrientationSettings m_CameraOrientationSettings;
    /// <summary>
    /// Parallel to the map dropdown options: entry x holds the map ID for option x. Entry 0 is -1,
    /// the "Default" map.
    /// </summary>
    private List<int> m_MapIDs = new List<int>();
    /// <summary>
    /// The map ID passed to the camera and formation lookups. It starts at -1, matching the
    /// "Default" option.
    /// </summary>
    private int m_MapID = -1;
    /// <summary>
    /// One entry per slot. A null entry means the slot is empty.
    /// </summary>
    private TestCharacter[] m_Testers = new TestCharacter[0];
    /// <summary>
    /// Per-slot ID returned by StatusEffects.ApplyEffect. The End and Pulse buttons pass it back to
    /// StatusEffects.
    /// </summary>
    private int[] m_StatusIDs = new int[0];
    private int m_MainTesterIndex;
    private int m_RecipientTesterIndex;
    private int m_OverrideTesterIndex;
    /// <summary>
    /// Number of filled slots in the ally half and in the opponent half. SwitchCharacters keeps
    /// them in step, and they choose the formation size.
    /// </summary>
    private int m_ActiveAllyTesterCount = 0;
    private int m_ActiveOpponentTesterCount = 0;
    /// <summary>
    /// The running action instance, checked against null to tell whether an action is playing.
    /// Unity's equality treats a destroyed object as null, so this reads as finished once its game
    /// object is destroyed.
    /// </summary>
    private ActionController m_CurrentAction;
    /// <summary>
    /// The last skill prefab requested. Update replays it while looping.
    /// </summary>
    private ActionController m_CurrentActionPrefab;
    private GameObject m_CurrentEnvironment;

    /// <summary>
    /// Returns the instance registered in Awake, or null before any instance has woken.
    /// </summary>
    public static ActionTestManager Get()
    {
        return s_Singleton;
    }


    public ActionController GetCurrentAction() {
        return m_CurrentAction;
    }

	public void SelectCharacterPrefab( string characterName )
	{
		foreach( ActionTestManager.TestCharacter character in m_Characters )
		{
			if( characterName.Contains( character.m_CharacterPrefab.name ) )
			{
			}	
		}
	}

    /// <summary>
    /// Only the first instance registers itself. Awake runs before any Start, so other scripts can
    /// call Get from their Start.
    /// </summary>
    void Awake()
    {
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }
    }

    // Use this for initialization
    void Start ()
    {
        // Loaded first because the map list and UpdateCharacterPositions below both read these
        // settings.
        m_FormationSettings = RailManager.LoadFormationSettings();
        m_CameraOrientationSettings = RailManager.LoadCameraOrientationSettings();

        // Sized before any dropdown value is assigned, because assigning a value can fire
        // SwitchCharacters, which writes into these arrays.
        m_Testers = new TestCharacter[m_CharacterDropdowns.Length];
        m_StatusIDs = new int[m_CharacterDropdowns.Length];

        // Fills the ground-type dropdown with the first two AudioManager.GroundType values, 0 and
        // 1. The volume field and the volume bar both route to ChangeVolume.
        if (m_AudioDropdown != null)
        {
            m_AudioDropdown.options.Clear();
            m_AudioDropdown.onValueChanged.AddListener(delegate (int index) { Singleton<AudioManager>.Instance.SetGroundType(((AudioManager.GroundType)index)); });
            for (int i = 0; i < 2; ++i)
            {
                m_AudioDropdown.options.Add(new Dropdown.OptionData(((AudioManager.GroundType)i).ToString()));
            }
            // float.Parse throws FormatException on text that is not a number, and then
            // ChangeVolume is not reached.
            m_Volume.onEndEdit.AddListener(delegate (string value) { ChangeVolume(float.Parse(value)); });
            m_VolumeBar.onValueChanged.AddListener(delegate (float value) { ChangeVolume(value); });
            // Restored after the listener is attached, so a saved value that differs from the
            // current one reaches AudioManager.SetGroundType.
            m_AudioDropdown.value = PlayerPrefs.GetInt(AUDIO_KEY, 0);
            ChangeVolume(PlayerPrefs.GetFloat(VOLUME_KEY, .5f));
        }

        for (int i = 0; i < m_CharacterDropdowns.Length; ++i)
        {
            // Copied into a local so that each delegate captures its own slot number. The for-loop
            // variable is shared, so delegates that captured i would all see its final value.
            int testerIndex = i;
            m_CharacterDropdowns[testerIndex].onValueChanged.AddListener(delegate (int characterIndex) { SwitchCharacters(testerIndex, characterIndex); });
            for(int j = 0; j < m_Characters.Length; ++j)
            {
                m_CharacterDropdowns[testerIndex].options.Add(new Dropdown.OptionData(m_Characters[j].m_CharacterPrefab.name));
            }
            // Assigning value fires onValueChanged when it differs from the current value, so this
            // is what spawns the restored character through SwitchCharacters.
            int previousIndex = PlayerPrefs.GetInt(CHAR_KEY + testerIndex, 0);
            Debug.Log("loading previously selected " + previousIndex);
            m_CharacterDropdowns[testerIndex].value = previousIndex;
        }

        // isOn is set before the listener is attached, so the explicit SelectMainTester call
        // initializes colors and skill buttons for every slot, whether selected or not.
        int mainTester = PlayerPrefs.GetInt(MAIN_TESTER_KEY, 0);
        for (int i = 0; i < m_MainTesterSelector.Length; ++i)
        {
            int testerIndex = i;
            m_MainTesterSelector[testerIndex].isOn = testerIndex == mainTester;
            SelectMainTester(m_MainTesterSelector[testerIndex].isOn, testerIndex);
            m_MainTesterSelector[testerIndex].onValueChanged.AddListener(delegate (bool selected) { SelectMainTester(selected, testerIndex); });
        }

        // Defaults to the first opponent slot. With 5 slots, GetAllyCount is 3, so the recipient
        // becomes slot 3.
        int recipientTester = PlayerPrefs.GetInt(RECIPIENT_TESTER_KEY, GetAllyCount());
        for (int i = 0; i < m_RecipientTesterSelector.Length; ++i)
        {
            int testerIndex = i;
            m_RecipientTesterSelector[testerIndex].isOn = testerIndex == recipientTester;
            SelectRecipientTester(m_RecipientTesterSelector[testerIndex].isOn, testerIndex);
            m_RecipientTesterSelector[testerIndex].onValueChanged.AddListener(delegate (bool selected) { SelectRecipientTester(selected, testerIndex); });
        }

        // Defaults to -1 so that no toggle starts on. m_OverrideTesterIndex then keeps its default
        // of 0.
        int overrideTester = PlayerPrefs.GetInt(OVERRIDE_TESTER_KEY, -1);
        for (int i = 0; i < m_OverrideTesterSelector.Length; ++i)
        {
            int testerIndex = i;
            m_OverrideTesterSelector[testerIndex].isOn = testerIndex == overrideTester;
            SelectOverrideTester(m_OverrideTesterSelector[testerIndex].isOn, testerIndex);
            m_OverrideTesterSelector[testerIndex].onValueChanged.AddListener(delegate (bool selected) { SelectOverrideTester(selected, testerIndex); });
        }

        for (int i = 0; i < m_DeathButtons.Length; ++i)
        {
            int index = i;
            m_DeathButtons[index].onClick.AddListener(delegate () { SetDeath(index); });
        }

        // Builds the map list: "Default" for ID -1, then each map ID seen for the first time, in
        // this order: boss cameras, normal cameras, boss formations. Each entry uses the entry's
        // name, or "Map <id>" when the name is empty.
        List<string> mapOptions = new List<string>();
        mapOptions.Add("Default");
        m_MapIDs.Add(-1);

        foreach (CameraOrientationSettings.MapSpecificOrientation orientations in m_CameraOrientationSettings.m_BossCameraOrientations)
        {
            if (!m_MapIDs.Contains(orientations.m_MapID))
            {
                if (String.IsNullOrEmpty(orientations.m_Name))
                {
                    mapOptions.Add("Map " + orientations.m_MapID);
                }
                else
                {
                    mapOptions.Add(orientations.m_Name);
                }
                m_MapIDs.Add(orientations.m_MapID);
            }
        }

        foreach (CameraOrientationSettings.MapSpecificOrientation orientations in m_CameraOrientationSettings.m_NormalCameraOrientations)
        {
            if (!m_MapIDs.Contains(orientations.m_MapID))
            {
                if (String.IsNullOrEmpty(orientations.m_Name))
                {
                    mapOptions.Add("Map " + orientations.m_MapID);
                }
                else
                {
                    mapOptions.Add(orientations.m_Name);
                }
                m_MapIDs.Add(orientations.m_MapID);
            }
        }

        foreach (FormationSettings.BossFormation formation in m_FormationSettings.m_BossFormations)
        {
            if (!m_MapIDs.Contains(formation.m_MapID))
            {
                if (String.IsNullOrEmpty(formation.m_Name))
                {
                    mapOptions.Add("Map " + formation.m_MapID);
                }
                else
                {
                    mapOptions.Add(formation.m_Name);
                }
                m_MapIDs.Add(formation.m_MapID);
            }
        }
        m_MapDropdown.ClearOptions();
        m_MapDropdown.AddOptions(mapOptions);
        // Looks up the ID through the parallel m_MapIDs list, so both lists must be filled in the
        // same order.
        m_MapDropdown.onValueChanged.AddListener(delegate (int x) { m_MapID = m_MapIDs[x]; UpdateCharacterPositions(); });
        m_BossToggle.onValueChanged.AddListener(delegate (bool x) { UpdateCharacterPositions(); });

        // Places any characters already spawned by the restored dropdown values and sets the
        // camera.
        UpdateCharacterPositions();


        // Apply passes the dropdown value as it is. End passes 0, which PlayStatus treats as
        // "remove status".
        m_ApplyButton.onClick.AddListener(delegate () { PlayStatus(m_StatusDropdown.value); });
        m_PulseButton.onClick.AddListener(delegate () { PulseStatus(); });
        m_EndButton.onClick.AddListener(delegate () { PlayStatus(0); });

        // Appended after any options the dropdown already has. PlayStatus maps dropdown value k to
        // m_Statuses[k - 1].
        for (int i = 0; i < m_Statuses.Length; ++i)
        {
            m_StatusDropdown.options.Add(new Dropdown.OptionData(m_Statuses[i].m_Name));
        }

        // Option 0 is "Default", so option k matches m_Environments[k - 1] in LoadEnvironment.
        List<string> environmentOptions = new List<string>();
        environmentOptions.Add("Default");
        foreach(TestEnvironment environment in m_Environments)
        {
            environmentOptions.Add(environment.m_MapPrefabName);
        }
        m_EnvironmentDropdown.ClearOptions();
        m_EnvironmentDropdown.AddOptions(environmentOptions);
        m_EnvironmentDropdown.onValueChanged.AddListener(LoadEnvironment);

        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.TEST, string.Empty);
    }

    private void Update()
    {
        if (m_CurrentAction != null && m_CurrentAction.character != null)
        { 
            TimeScaleFX[] fx = FindObjectsOfType<TimeScaleFX>();
            foreach (TimeScaleFX fxInst in fx)
            {
            }
        }

        // Once the previous action reads as null, the last prefab is started again. PlaySkill sets
        // m_CurrentAction right away, so this fires once per finished action.
        if (m_LoopToggle.isOn && m_CurrentAction == null && m_CurrentActionPrefab != null) {
            PlaySkill(m_CurrentActionPrefab);
        }

        // disable interactable GUI elements if an action is playing
        for (int i = 0; i < m_SkillButtons.Length; ++i)
        {
            // Skill buttons and character dropdowns stay usable while looping, so the looped skill
            // can be swapped. SwitchCharacters still refuses to act while an action is alive.
            m_SkillButtons[i].interactable = (m_CurrentAction == null || m_LoopToggle.isOn);
        }
        for (int i = 0; i < m_CharacterDropdowns.Length; ++i)
        {
            m_CharacterDropdowns[i].interactable = (m_CurrentAction == null || m_LoopToggle.isOn);
        }
        
    }

    /// <summary>
    /// Runs after all Update calls. Each panel is hidden for an empty slot, left unchanged when no
    /// Canvas is found above it, and otherwise moved to the character's overhead point projected
    /// onto that canvas.
    /// </summary>
    private void LateUpdate()
    {
        for (int i = 0; i < m_Testers.Length; ++i)
        {
            if (m_Testers[i] == null || m_Testers[i].m_ActiveCharacter == null)
            {
                m_OverheadPanels[i].gameObject.SetActive(false);
                continue;
            }

            Canvas canvas = Util.GetComponentInHighestParent<Canvas>(m_OverheadPanels[i].transform);
            if (canvas == null)
            {
                continue;
            }

            m_OverheadPanels[i].gameObject.SetActive(true);
            Vector3 charOverheadPoint = m_Testers[i].m_ActiveCharacter.GetComponent<BattleChar>().GetFixedOverheadPoint();
            Vector3 projectedPos = Util.ProjectOntoCanvas(charOverheadPoint, canvas);
            m_OverheadPanels[i].transform.position = projectedPos;
        }
    }

    /// <summary>
    /// Destroys the previous loaded environment first. Index 0 shows the default scene object. Any
    /// other index loads m_Environments[index - 1], falls back to the default when the prefab is
    /// not found, and copies the default's rotation onto the new instance.
    /// </summary>
    private void LoadEnvironment(int index)
    {
        if (m_CurrentEnvironment != null)
        {
            Destroy(m_CurrentEnvironment);
        }

        if (index == 0)
        {
            m_DefaultEnvironment.SetActive(true);
            return;
        }

        m_DefaultEnvironment.SetActive(false);
        GameObject prefab = TestEnvironment.LoadPrefab(m_Environments[index - 1].m_MapBundlePath, m_Environments[index - 1].m_MapPrefabName);
        if (prefab == null)
        {
            m_DefaultEnvironment.SetActive(true);
            return;
        }
        m_CurrentEnvironment = Instantiate(prefab);
        m_CurrentEnvironment.transform.rotation = m_DefaultEnvironment.transform.rotation;
    }

    /// <summary>
    /// Camera position and look-at come back in the local space of m_PlayerCharacterParent and are
    /// converted to world space. The transition length of 0 makes the camera jump straight there.
    /// </summary>
    private void UpdateCharacterPositions()
    {
        Vector3 camPos;
        Vector3 camLookAt;
        m_CameraOrientationSettings.GetCameraOrientation(m_MapID, m_BossToggle.isOn, out camPos, out camLookAt);
        Vector3 globalCamPos = m_PlayerCharacterParent.transform.localToWorldMatrix.MultiplyPoint(camPos);
        Vector3 globalCamLookAt = m_PlayerCharacterParent.transform.localToWorldMatrix.MultiplyPoint(camLookAt);
        CameraMovementController.Instance().StartTransition(new SimpleTransform(globalCamPos, Quaternion.LookRotation((globalCamLookAt - globalCamPos), new Vector3(0, 1, 0))), 0f);

        if (m_ActiveAllyTesterCount > 0)
        {
            // Formation placements are handed out counting down. With filled ally slots 0 and 2,
            // the count is 2, so slot 0 gets placement 1 and slot 2 gets placement 0.
            // SetAsLastSibling leaves the children ordered by slot.
            Formation allyFormation = m_FormationSettings.GetFormation(true, m_BossToggle.isOn, m_ActiveAllyTesterCount, m_MapID);
            int placementIndex = m_ActiveAllyTesterCount - 1;
            for (int i = 0; i < GetAllyCount(); ++i)
            {
                if (m_Testers[i] == null)
                {
                    continue;
                }
                // When the formation has fewer placements than needed, this logs an error and
                // disables this component, which stops its Update and LateUpdate.
                if (placementIndex >= allyFormation.GetPlacementCount())
                {
                    Debug.LogError("Somthing failed. Tell Robin about this log.");
                    this.enabled = false;
                }
                LocalTransform newTransform = allyFormation.GetPlacement(placementIndex);
                m_Testers[i].m_ActiveCharacter.transform.localPosition = newTransform.mPosition;
                m_Testers[i].m_ActiveCharacter.transform.localRotation = newTransform.mRotation;
                m_Testers[i].m_ActiveCharacter.transform.SetAsLastSibling();
                placementIndex--;
            }
        }
        

        if (m_ActiveOpponentTesterCount > 0)
        {
            Formation opponentFormation = m_FormationSettings.GetFormation(false, m_BossToggle.isOn, m_ActiveOpponentTesterCount, m_MapID);
            int placementIndex = m_ActiveOpponentTesterCount - 1;
            // Opponents use the slots from GetAllyCount() to the end and get their own formation,
            // built from the opponent count.
            for (int i = GetAllyCount(); i < m_Testers.Length; ++i)
            {
                if (m_Testers[i] == null)
                {
                    continue;
                }
                if (placementIndex >= opponentFormation.GetPlacementCount())
                {
                    Debug.LogError("Somthing failed. Tell Robin about this log.");
                    this.enabled = false;
                }
                LocalTransform newTransform = opponentFormation.GetPlacement(placementIndex);
                m_Testers[i].m_ActiveCharacter.transform.localPosition = newTransform.mPosition;
                m_Testers[i].m_ActiveCharacter.transform.localRotation = newTransform.mRotation;
                m_Testers[i].m_ActiveCharacter.transform.SetAsLastSibling();
                placementIndex--;
            }
        }
    }

    /// <summary>
    /// Fires the get-hit trigger on the first Animator under the slot's character. It does nothing
    /// for an empty slot or when no Animator is found.
    /// </summary>
    private void GetHit(int index)
    {
        if (m_Testers[index] == null)
        {
            return;
        }
        Animator StarAnim = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<Animator>();
        if (StarAnim == null)
        {
            return;
        }
        StarAnim.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETHIT);
    }

    /// <summary>
    /// Toggles death for a slot and sets the button label to the next action. Nothing happens
    /// without a BattleChar, its animator or the label text. Without a KoschaDeathHandler or a
    /// DeathEffects2 component the press is also ignored.
    /// </summary>
    private void SetDeath(int index)
    {
        if (m_Testers[index] == null)
        {
            return;
        }
        BattleChar character = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<BattleChar>();
        DeathEffects2 effect = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<DeathEffects2>();
        Text buttonText = m_DeathButtons[index].GetComponentInChildren<Text>();
        if (character == null || character.GetAnimator() == null || buttonText == null)
        {
            return;
        }
        // Searched with includeInactive true, so a handler on an inactive child is found too.
        KoschaDeathHandler koschaDeathHandler = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<KoschaDeathHandler>(true);
        if (koschaDeathHandler != null)
        {
            // When the second-stage animator is dead, the death is undone. Otherwise the label is
            // chosen from IsDead() before this press marks the character dead and triggers its
            // hit.
            if (koschaDeathHandler.m_SecondStageAnimator.GetBool(BattleChar.ANIMATOR_BOOL_DEAD))
            {
                koschaDeathHandler.UndoDeath();
                buttonText.text = "kill";
            }
            else
            {
                if (koschaDeathHandler.IsDead())
                {
                    buttonText.text = "revive";
                }
                else
                {
                    buttonText.text = "kill";
                }
                character.SetAnimatorDead(true);
                character.TriggerAnimatorHit();
            }
        }
        else
        {
            // Single-stage path: undo when already dead, otherwise mark the character dead and
            // trigger its hit.
            if (effect != null)
            {
                if (effect.IsDead())
                {
                    effect.UndoDeath();
                    buttonText.text = "kill";
                }
                else
                {
                    buttonText.text = "revive";
                    character.SetAnimatorDead(true);
                    character.TriggerAnimatorHit();
                }
            }
        }
    }

    /// <summary>
    /// Dropdown tint shows the slot roles: yellow for main and recipient together, red for
    /// recipient only, green for main only, white for neither. Deselecting only recolors;
    /// m_RecipientTesterIndex keeps its last selected value.
    /// </summary>
    void SelectRecipientTester(bool selected, int testerIndex)
    {
        if (selected)
        {
            m_RecipientTesterIndex = testerIndex;
            m_CharacterDropdowns[testerIndex].targetGraphic.color = (m_RecipientTesterIndex == m_MainTesterIndex) ? Color.yellow : Color.red;
            PlayerPrefs.SetInt(RECIPIENT_TESTER_KEY, testerIndex);
        }
        else if (testerIndex == m_MainTesterIndex)
        {
            m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.green;
        }
        else
        {
            m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.white;
        }
    }

    /// <summary>
    /// Only records and saves the selection. Deselecting changes nothing, and the override is used
    /// only when the override toggle is on in PlaySkill.
    /// </summary>
    void SelectOverrideTester(bool selected, int testerIndex)
    {
        if (selected)
        {
            m_OverrideTesterIndex = testerIndex;
            PlayerPrefs.SetInt(OVERRIDE_TESTER_KEY, testerIndex);
        }
    }

    /// <summary>
    /// Dropdown value minus one is the template index, so an empty slot passes -1 and every skill
    /// button shows "No Skill". The selected character gets the "select" trigger and a deselected
    /// one gets "passiveGetHit".
    /// </summary>
    void SelectMainTester(bool selected, int testerIndex)
    {
        if (selected)
        {
            m_MainTesterIndex = testerIndex;
            m_CharacterDropdowns[testerIndex].targetGraphic.color = (m_MainTesterIndex == m_RecipientTesterIndex) ? Color.yellow : Color.green;
            SetupSkillButtons(m_CharacterDropdowns[testerIndex].value - 1);
            PlayerPrefs.SetInt(MAIN_TESTER_KEY, testerIndex);
            if (m_Testers[testerIndex] != null && m_Testers[testerIndex].m_ActiveCharacter != null)
            {
                m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("select");
            }
            
        }
        else
        {
            if (m_Testers[testerIndex] != null && m_Testers[testerIndex].m_ActiveCharacter != null)
            {
                m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("passiveGetHit");
            }
            if (testerIndex == m_RecipientTesterIndex)
            {
                m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.red;
            }
            else
            {
                m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.white;
            }
        }
        // Rebuilds the trigger buttons for whichever slot is main now, on both select and
        // deselect.
        SetupTriggers();
    }

    /// <summary>
    /// Rejected while an action is alive, because that action refers to the character being
    /// replaced.
    /// </summary>
    void SwitchCharacters(int testerIndex, int characterIndex)
    {
        if (m_CurrentAction != null)
        {
            Debug.LogError("ActionTester.SwitchCharacters: Cannot switch characters mid action.");
            return;
        }

        // Removes the previous occupant and decrements that half's count, keeping the counts equal
        // to the filled slots.
        if (m_Testers[testerIndex] != null)
        {
            if (testerIndex < GetAllyCount())
            {
                m_ActiveAllyTesterCount--;
            }
            else
            {
                m_ActiveOpponentTesterCount--;
            }
            Destroy(m_Testers[testerIndex].m_ActiveCharacter);
            m_Testers[testerIndex] = null;
        }

        // Stops looping, because the remembered prefab belongs to the old character.
        m_LoopToggle.isOn = false;
        m_CurrentActionPrefab = null;

        // Saves the raw dropdown value before the shift below, so value 0 restores an empty slot.
        PlayerPrefs.SetInt(CHAR_KEY + testerIndex, characterIndex);

        characterIndex--;
        if (characterIndex < 0)
        {
            UpdateCharacterPositions();
            return;
        }

        m_Testers[testerIndex] = m_Characters[characterIndex].Clone();
        // SetParent keeps the world position. UpdateCharacterPositions then sets the local
        // position and rotation from the formation.
        m_Testers[testerIndex].m_ActiveCharacter = Instantiate(m_Characters[characterIndex].m_CharacterPrefab);
        if (testerIndex < GetAllyCount())
        {
            m_ActiveAllyTesterCount++;
            m_Testers[testerIndex].m_ActiveCharacter.transform.SetParent(m_PlayerCharacterParent);
        }
        else
        {
            m_ActiveOpponentTesterCount++;
            m_Testers[testerIndex].m_ActiveCharacter.transform.SetParent(m_OpponentCharacterParent);
            // Opponents are flipped to face the allies.
            m_Testers[testerIndex].m_ActiveCharacter.GetComponent<BattleChar>().flip();
        }

        if (testerIndex == m_MainTesterIndex)
        {
            m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("select");
            SetupTriggers();
            SetupSkillButtons(characterIndex);
        }

        UpdateCharacterPositions();
    }

    /// <summary>
    /// Creates one button per Trigger parameter of the main tester's first Animator. Does nothing
    /// when the main slot is empty, leaving the old buttons in place.
    /// </summary>
    void SetupTriggers()
    {
        if (m_Testers[m_MainTesterIndex] == null)
        {
            return;
        }

        // clear old buttons
        int childCount = m_TriggerSection.childCount;
        // Destroy is deferred until the end of the frame, so the children stay in place and
        // GetChild(i) stays valid for every index counted above.
        for (int i = 0; i < childCount; ++i)
        {
            Destroy(m_TriggerSection.GetChild(i).gameObject);
        }

        Animator animator = m_Testers[m_MainTesterIndex].m_ActiveCharacter.GetComponentInChildren<Animator>();
        int index = 0;
        for (int i = 0; i < animator.parameters.Length; ++i)
        {
            if (animator.parameters[i].type == AnimatorControllerParameterType.Trigger)
            {
                // add buttons
                Button newButton = Instantiate(m_TriggerButtonDefault);
                newButton.gameObject.SetActive(true);
                int index2 = i;
                // The delegate reads the parameter name from the animator at click time, using the
                // copied index.
                newButton.onClick.AddListener(delegate () { PlayTrigger(animator.parameters[index2].name); });
                newButton.GetComponentInChildren<Text>().text = animator.parameters[index2].name;

                // Position
                RectTransform rectTransform = newButton.GetComponent<RectTransform>();
                rectTransform.SetParent(m_TriggerSection, false);
                // Buttons sit side by side. With three triggers and buttons 100 wide, they sit at
                // x 0, 100 and 200, and the section is resized to 300.
                rectTransform.anchoredPosition = new Vector3(index * rectTransform.sizeDelta.x, 0, 0);
                ++index;
                m_TriggerSection.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_TriggerButtonDefault.GetComponent<RectTransform>().sizeDelta.x * index);
            }
        }
    }

    /// <summary>
    /// Button i plays m_ActionPrefabs[i] of template characterIndex. An index of -1, or a button
    /// past the end of that list, shows "No Skill".
    /// </summary>
    void SetupSkillButtons(int characterIndex)
    {
        for (int i = 0; i < m_SkillButtons.Length; ++i)
        {
            Text buttonText = m_SkillButtons[i].GetComponentInChildren<Text>();
            // Clears only the listeners added at runtime, so old skills are not kept on the
            // button.
            m_SkillButtons[i].onClick.RemoveAllListeners();
            if (characterIndex >= 0 && i < m_Characters[characterIndex].m_ActionPrefabs.Length)
            {
                if (m_Characters[characterIndex].m_ActionPrefabs[i] != null)
                {
                    ActionController actionPrefab = m_Characters[characterIndex].m_ActionPrefabs[i];
                    m_SkillButtons[i].onClick.AddListener(delegate () { PlaySkill(actionPrefab); });
                    buttonText.text = actionPrefab.name;
                }
                else
                {
                    // A null entry leaves the button without a listener and keeps its previous
                    // label.
                    Debug.LogError("Character has " + m_Characters[characterIndex].m_ActionPrefabs.Length + " ActionPrefabs, but one of it is null (" + i + ")");
                }
            }
            else
            {
                buttonText.text = "No Skill";
            }
        }
    }

    /// <summary>
    /// Fires the named trigger on the main tester's first Animator, or does nothing when the main
    /// slot is empty.
    /// </summary>
    void PlayTrigger(string name)
    {
        if (m_Testers[m_MainTesterIndex] == null)
        {
            return;
        }
        Animator animator = m_Testers[m_MainTesterIndex].m_ActiveCharacter.GetComponentInChildren<Animator>();
        animator.SetTrigger(name);
    }

    /// <summary>
    /// Value 0 removes status: FX under m_StatusParent lying within Util.EPSILON of the character's
    /// position are destroyed, and the material effect stored for the slot is ended. Any other
    /// value k applies m_Statuses[k - 1].
    /// </summary>
    void PlayStatus(int statusIndex)
    {
        if (m_Testers[m_MainTesterIndex] == null)
        {
            return;
        }
        if (statusIndex == 0)
        {
            for (int i = 0; i < m_StatusParent.childCount; ++i)
            {
                if (Vector3.Distance(m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.position, m_StatusParent.GetChild(i).position) < Util.EPSILON)
                {
                    Destroy(m_StatusParent.GetChild(i).gameObject);
                }
            }
            StatusEffects.EndEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_StatusIDs[m_MainTesterIndex]);
            return;
        }
        statusIndex--;

        if (m_Statuses[statusIndex].m_Material != null)
        {
            // Replaces the slot's stored ID, so End and Pulse act on the most recent material
            // effect.
            m_StatusIDs[m_MainTesterIndex] = StatusEffects.ApplyEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_Statuses[statusIndex].m_Material);
        }

        for (int i = 0; i < m_Statuses[statusIndex].m_FXPrefabs.Length; ++i)
        {
            if (m_Statuses[statusIndex].m_FXPrefabs[i] == null)
            {
                continue;
            }
            GameObject fxInstance = (GameObject)Instantiate(m_Statuses[statusIndex].m_FXPrefabs[i], m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.position, m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.rotation);
            // Spawned at the character's position and parented to m_StatusParent rather than the
            // character. The position check above is what finds them again.
            fxInstance.transform.SetParent(m_StatusParent);
        }
    }

    void PulseStatus()
    {
        if (m_Testers[m_MainTesterIndex] == null)
        {
            return;
        }
        StatusEffects.PulseEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_StatusIDs[m_MainTesterIndex]);
    }
	
	/// <summary>
	/// Records the prefab before any checks, so a press during a running action becomes the next
	/// prefab the loop plays. An action starts only when both the main and the recipient slots are
	/// filled.
	/// </summary>
	void PlaySkill(ActionController actionPrefab)
	{
		m_CurrentActionPrefab = actionPrefab;
		if (m_CurrentAction != null)
		{
			return;
		}
        if (m_Testers[m_MainTesterIndex] == null || m_Testers[m_RecipientTesterIndex] == null)
        {
            return;
        }

		m_CurrentAction = Instantiate< ActionController >(actionPrefab);
        m_CurrentAction.character = m_Testers[m_MainTesterIndex].m_ActiveCharacter;
        m_CurrentAction.transform.SetParent(m_ControllerParent);
        AddTargetsToCurrentAction();
        // An override is attached only when the toggle is on and the override slot has a character
        // with an override prefab. It is driven by that slot's character.
        if (m_OverrideToggle.isOn && m_Testers[m_OverrideTesterIndex] != null && m_Testers[m_OverrideTesterIndex].m_OverridePrefab != null)
        {
            m_CurrentAction.acOverride = Instantiate<ACOverride>(m_Testers[m_OverrideTesterIndex].m_OverridePrefab);
            m_CurrentAction.acOverride.transform.SetParent(m_ControllerParent);
            m_CurrentAction.acOverride.setAC(m_CurrentAction);
            m_CurrentAction.acOverride.character = m_Testers[m_OverrideTesterIndex].m_ActiveCharacter;
        }
        // Left inactive unless auto-start is on.
        m_CurrentAction.gameObject.SetActive(m_AutoStartToggle.isOn);
	}

    /// <summary>
    /// The recipient is always added first, so target index 0 is the recipient.
    /// </summary>
    private void AddTargetsToCurrentAction()
    {
        if (m_CurrentAction.addons.getHitAddons.Length != m_CurrentAction.projectileSettings.Length)
        {
            Debug.LogWarning("ActionTestManager.AddTargetsToCurrentAction: The number of hits does not equal the number of projectiles. This is not wrong but it's weird.");
        }

        // clear out previous targets and add the recipient tester
        m_CurrentAction.targetChars.Clear();
        m_CurrentAction.targetChars.Add(m_Testers[m_RecipientTesterIndex].m_ActiveCharacter);

        // if the action does not use individual targets, or uses multiple random projectiles, add all other characters
        if (!m_CurrentAction.actionSetup.individualTargetActions || m_CurrentAction.actionSetup.multipleRandomProjectileTargets)
        {
            if (m_RecipientTesterIndex < GetAllyCount())
            {
                for (int i = 0; i < GetAllyCount(); ++i)
                {
                    if (i != m_RecipientTesterIndex && m_Testers[i] != null && m_Testers[i].m_ActiveCharacter != null)
                    {
                        m_CurrentAction.targetChars.Add(m_Testers[i].m_ActiveCharacter);
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_Testers.Length - GetAllyCount(); ++i)
                {
                    int index = i + GetAllyCount();
                    if (index != m_RecipientTesterIndex && m_Testers[index] != null && m_Testers[index].m_ActiveCharacter != null)
                    {
                        m_CurrentAction.targetChars.Add(m_Testers[index].m_ActiveCharacter);
                    }
                }
            }
        }


        // Projectile 0 always hits the recipient. Every other projectile picks a random target
        // from 0 to Count - 1, since the upper bound of the int Range overload is exclusive.
        if (m_CurrentAction.actionSetup.multipleRandomProjectileTargets)
        {
            m_CurrentAction.projectileSettings[0].targetIndex = 0;
            for (int i = 1; i < m_CurrentAction.projectileSettings.Length; ++i)
            {
                m_CurrentAction.projectileSettings[i].targetIndex = UnityEngine.Random.Range(0, m_CurrentAction.targetChars.Count);
            }
        }
    }

    /// <summary>
    /// The value shown and applied is clamped to 0..1. Assigning the bar's value fires its listener
    /// again only when the value changes, so the second call settles. Camera.main needs an
    /// AudioSource.
    /// </summary>
    private void ChangeVolume(float value)
    {
        PlayerPrefs.SetFloat(VOLUME_KEY, value);
        value = Mathf.Clamp01(value);
        m_Volume.text = value.ToString();
        m_VolumeBar.value = value;
        Camera.main.GetComponent<AudioSource>().volume = value;
    }

    /// <summary>
    /// Allies get the larger half of the slots. For 5 slots this gives 3 allies (slots 0 to 2) and
    /// 2 opponents, for 4 slots it gives 2, and for 0 slots it gives 0.
    /// </summary>
    private int GetAllyCount()
    {
        return Mathf.CeilToInt(m_Testers.Length / 2f);
    }
}

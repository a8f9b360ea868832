/*
 * Drives the hero awakening screen: it lists every unit of the current user, shows a 3D model of
 * the selected one, and shows the gems the next awakening level needs against how many of each the
 * user owns. Initialize must have run before Setup or any selection, because SetSelected uses the
 * hero locator it creates. Setup builds the list, then SetSelected loads the model and SetUpGems
 * fills the gem slots and the Awaken button. ButtonAwaken sends the craft request and hides
 * m_HiddenObjects. While the menu is enabled, any units update rebuilds the screen through
 * UnitsUpdated, spawns the awakening effect and starts a two-second timer that Update uses to
 * restore the hidden objects and play the buff animation, whereas item updates only refresh the
 * gem slots.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class Menu_Awakening : GameMenu
{
	public ScrollBox m_HeroScrollBox;
    public Button m_AwakenButton;
    public Text m_AwakenLevelText;
    public Image m_SkillIcon;
    public Text m_SkillText;
    public GameObject m_AwakeningFXPrefab;
    public GameObject m_AwakeningCharFXPrefab;
    public GameObject m_AwakeningPanel;
    public GameObject m_MaxAwakeningPanel;
    public subMenu_AwakenStatsBonus m_AwakeningStats;
    public GameObject m_FXSkill;
    public GameObject m_FXBAwakeButton;
    public RectTransform m_RectAnchorSkillFX;
    /// <summary>
    /// The three gem arrays are parallel, one entry per slot; SetUpGems indexes the FX and label
    /// arrays up to m_GemIcons.Length, so they must be at least as long as m_GemIcons.
    /// </summary>
    public Text[] m_GemCountLabels = new Text[0];
    public SpriteSwapper[] m_GemIcons = new SpriteSwapper[0];
    public GameObject[] m_GemFX = new GameObject[0];

    /// <summary>
    /// Written only by SetUpGems: true when at least one slot is shown and no slot whose item was
    /// found lacks its required count.
    /// </summary>
    bool m_CanAwaken = false;
    private Transform m_CameraLocator;
    /// <summary>
    /// Models and the awakening effect are parented here; Initialize places it at a fixed world
    /// transform.
    /// </summary>
    private Transform m_HeroLocator;
    /// <summary>
    /// Kept so the previous instance is destroyed before a new one spawns.
    /// </summary>
    private GameObject m_AwakeningFX;
    private GameObject m_AwakeningCharFX;
    /// <summary>
    /// Hidden right after the awaken request is sent, shown again on a failed response or when the
    /// timer in Update runs out.
    /// </summary>
    public GameObject[] m_HiddenObjects = new GameObject[0];

    /// <summary>
    /// One entry per unit, in the order of units.Values; each item's m_Index equals its slot here.
    /// </summary>
    listItem_Unit[] m_UnitListItems = new listItem_Unit[0];
    int m_SelectedIndex = 0;

    /// <summary>
    /// Negative or near zero means idle; UnitsUpdated sets it to 2 seconds and Update counts it
    /// down.
    /// </summary>
    private float m_AwakenTimer = -1f;
    /// <summary>
    /// Item IDs of the gem slots shown by the last SetUpGems; UnitsUpdated reuses them to pick gem
    /// prefabs.
    /// </summary>
    private int[] m_GemIDs = new int[0];

    static readonly int MAX_LOADED_UNITS = 2;
    /// <summary>
    /// Class IDs whose bundles are loaded, oldest selection first, kept to at most MAX_LOADED_UNITS
    /// entries.
    /// </summary>
    List<int> m_LoadedUnits = new List<int>();
    
    public delegate void heroesAwakened (int count);
    /// <summary>
    /// Raised with a count of 1 only after the server confirms an awakening.
    /// </summary>
    public static event heroesAwakened onHeroesAwakened;

    public void Initialize()
    {
        m_CameraLocator = new GameObject("AwakeningCameraLocator").transform;
        m_CameraLocator.transform.position = new Vector3(253f, 5033f, -902f);
        m_CameraLocator.transform.eulerAngles = new Vector3(0f, 56f, 0f);

        m_HeroLocator = new GameObject("AwakeningHeroLocator").transform;
        m_HeroLocator.transform.position = new Vector3(274f, 5032f, -887f);
        m_HeroLocator.transform.eulerAngles = new Vector3(0f, 275f, 0f);
	}

    void OnEnable()
    {
        // Paired with the removals in OnDisable, so refreshes only happen while the menu is
        // active.
        ItemManager.OnItemsUpdate += ItemsUpdated;
        UnitManager.OnUnitsUpdate += UnitsUpdated;
	}	

    public void Setup()
    {
        gameObject.SetActive(true);

        m_AwakeningStats.gameObject.SetActive(false);
        m_HeroScrollBox.Clear();
        int curIndex = 0;
        m_UnitListItems = new listItem_Unit[BlitzHelper.currentUser.units.Count];
        foreach (Character unit in BlitzHelper.currentUser.units.Values)
        {
            listItem_Unit listItem = listItem_Unit.Instantiate(unit, false, false, 0);
            listItem.m_Index = curIndex;
			// listItem is declared inside the loop, so each lambda captures its own item and
			// reports its own index.
			listItem.GetComponent<Core.UI.ButtonBehaviour>().onClick.AddListener (() => {ButtonUnitSelected(listItem);});			
			bool canAwaken = UnitCanAwaken(unit);
            // Units at awakened level 3 or more get no border glow even when they own the items,
            // matching the max panel SetUpGems shows above level 2.
            if(unit.awakenedLevel >= 3)
            {
                canAwaken = false;
            }
			listItem.ShowBorderFX(canAwaken);
			m_HeroScrollBox.AddItem(listItem.GetComponent<RectTransform>());
            m_UnitListItems[curIndex] = listItem;
            curIndex++;
        }

        // Reselects the stored index, so a rebuild keeps the same list position.
        SetSelected(m_SelectedIndex);
        SetUpGems();
        DB.StoryDB.DoTutorialStoryIfNotDone("Awakening", null);
    }

    void SetUpGems()
    {
        // Looks the unit up again by ID so the panel reflects the user's current data, not the
        // list item's copy.
        int unitID = m_UnitListItems[m_SelectedIndex].GetUnitInfo().unitID;
        Character unit = BlitzHelper.currentUser.units[unitID];

        int nextAwakeningLevel = unit.awakenedLevel;

        // Fully awakened: the early return leaves the gem slots and button as they were.
        if (unit.awakenedLevel > 2)
        {
            m_MaxAwakeningPanel.SetActive(true);
            m_AwakeningPanel.SetActive(false);
            return;
        }
        else
        {
            m_MaxAwakeningPanel.SetActive(false);
            m_AwakeningPanel.SetActive(true);
        }

        int craftingID = DB.AwakenDB.GetAwakeningCraftingID(unit.classID, unit.awakenedLevel + 1);
        List<DB.CraftingDB.cRequirement> requirements = DB.CraftingDB.GetCraftingRequirement(craftingID);
        // Slots are capped by the icons available; with 4 requirements and 3 icons only the first
        // 3 are shown and checked.
        m_GemIDs = new int[Mathf.Min(requirements.Count, m_GemIcons.Length)];

        m_CanAwaken = m_GemIDs.Length > 0;

        for (int i = 0; i < m_GemIDs.Length; i++)
        {
            m_GemIDs[i] = requirements[i].reqKey;

            Item item = DB.ItemDB.GetItem(m_GemIDs[i]);
            // A missing item hides its slot but does not clear m_CanAwaken.
            if (item == null)
            {
                Debug.LogError("Menu_Awakening: Can't find item " + m_GemIDs[i]);
                m_GemIcons[i].gameObject.SetActive(false);
                m_GemFX[i].SetActive(false);
                m_GemCountLabels[i].gameObject.SetActive(false);
            }
            else
            {
                string sprPath = ResourcePaths.PATH_ITEM_ICONS + item.img;
                m_GemIcons[i].SetSprite(sprPath);

			    m_GemFX[i].SetActive(true);

                m_GemIcons[i].gameObject.SetActive(true);
                m_GemCountLabels[i].gameObject.SetActive(true);

                List<ItemAttribute> itemAttrib = DB.ItemDB.GetItemAttributes(m_GemIDs[i]);
                if (itemAttrib.Count > 0)
                {
                    // The first attribute's val1 to val3 are read as 0 to 255 RGB; 255, 128, 0
                    // gives (1, 0.5, 0). UnitsUpdated later copies this tint to the gem effect
                    // material.
                    m_GemIcons[i].GetComponent<Image>().color = new Color(itemAttrib[0].val1 / 255f, itemAttrib[0].val2 / 255f, itemAttrib[0].val3 / 255f);
                }

                int itemCount = 0;
                if (BlitzHelper.currentUser.items.ContainsKey(m_GemIDs[i]))
                {
                    itemCount = BlitzHelper.currentUser.items[m_GemIDs[i]];
                }
                // Shows owned against required, e.g. 3 of 5 reads "3 / 5", gets the
                // out-of-resources colour and disables awakening. Unlike UnitCanAwaken, repeated
                // item IDs are checked one requirement at a time, not summed.
                m_GemCountLabels[i].text = itemCount + " / " + requirements[i].reqVal;

                if (itemCount < requirements[i].reqVal)
                {
                    m_GemCountLabels[i].color = ColorConstants.outOfResources;
                    m_CanAwaken = false;
                }
                else
                {
                    m_GemCountLabels[i].color = Color.white;
                }
            }
        }
        // Hides the slots left over when the recipe needs fewer gems than there are icons.
        for (int i = m_GemIDs.Length; i < m_GemIcons.Length; i++)
        {
			m_GemIcons[i].gameObject.SetActive(false);
			m_GemFX[i].SetActive(false);
            m_GemCountLabels[i].gameObject.SetActive(false);
        }

		m_AwakenButton.interactable = m_CanAwaken;
        if (m_CanAwaken == false)
        {
            HideEffects();
        }
        HideEffects ();
        // Shows the level being reached; awakenedLevel 1 displays "2".
        m_AwakenLevelText.text = (unit.awakenedLevel + 1).ToString();

        Skill nextSkill = unit.nextAwakeningSkill;

        if(nextSkill == null)
        {
            m_SkillIcon.gameObject.SetActive(false);
            m_SkillText.gameObject.SetActive(false);
            return;
        }
        else
        {
            m_SkillIcon.gameObject.SetActive(true);
            m_SkillText.gameObject.SetActive(true);
            // The icon comes from Singleton<ABM>.loadAsset using the skill's img value as given.
            m_SkillIcon.sprite = Singleton<ABM>.Instance.loadAsset<Sprite>(nextSkill.img); 
    
            string awakenLvlStr = "<color=#cccc00>UPGRADE:</color>";
            string awakenDesc = DB.AwakenDB.GetAwakenSkillDesc(unit.classID, unit.awakenedLevel + 1);
            // The prefix starts as UPGRADE and becomes NEW when AwakenDB marks the skill as new at
            // that level.
            if ( DB.AwakenDB.AwakenSkillIsNew(unit.classID, unit.awakenedLevel + 1) ) {
                awakenLvlStr = "<color=#ffdd46>NEW:</color>";
            }

            // An awakening-specific description wins; the skill's own description is the fallback.
            if ( string.IsNullOrEmpty(awakenDesc) ) {
                m_SkillText.text = awakenLvlStr + nextSkill.description;
            }
            else {
                m_SkillText.text = awakenLvlStr + awakenDesc;
            }
        }
    }

    void OnDisable()
    {
        ItemManager.OnItemsUpdate -= ItemsUpdated;
        UnitManager.OnUnitsUpdate -= UnitsUpdated;
        // Handlers are removed before this check, so without a VillageManager the light maps are
        // not reset and m_LoadedUnits keeps its entries.
        if (VillageManager.Instance == null)
            return;
        
        VillageManager.Instance.m_assetHandler.SetSceneLightMapsToVillage();

        // Unloads every bundle this menu still holds and then forgets them.
        foreach (int unitClassID in m_LoadedUnits)
        {
            UnloadUnit(unitClassID);
        }
        m_LoadedUnits.Clear();
    }

    private void ItemsUpdated(Dictionary<int, int> newItems, string source)
    {
        // Owned counts changed, so only the gem labels and the button state need redoing.
        SetUpGems();
    }

    private void UnitsUpdated(Character[] newUnits, string source)
    {
        Setup();

        // Setup hides the stats panel through SetSelected, so it is shown again after the rebuild.
        m_AwakeningStats.gameObject.SetActive(true);

        HideEffects ();

        // After two seconds Update restores the hidden objects and triggers the buff animation.
        m_AwakenTimer = 2f;

        if (m_AwakeningFX != null)
        {
            Destroy(m_AwakeningFX);
        }

        m_AwakeningFX = Instantiate(m_AwakeningFXPrefab) as GameObject;
        m_AwakeningFX.transform.parent = m_HeroLocator;
        m_AwakeningFX.transform.localPosition = Vector3.zero;
        // Faces the effect back toward the main camera.
        m_AwakeningFX.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);

        for (int i = 0; i < m_GemIDs.Length; i++)
        {
            // Effect children are named by slot: slot 0 looks for "Gem01", slot 1 for "Gem02".
            string childName = "Gem0" + (i + 1);
            Transform gem = Core.Util.FindInTransformChildren(m_AwakeningFX.transform, childName);
            if (gem != null)
            {
                Item item = DB.ItemDB.GetItem(m_GemIDs[i]);
                if (item == null)
                {
                    Debug.LogError("Menu_Awakening: Can't find item " + m_GemIDs[i]);
                    continue;
                }

                string path = ResourcePaths.PATH_ITEM_PREFABS + item.img;
                GameObject gemPrefab = Resources.Load<GameObject>(path);

                // Items without a prefab under PATH_ITEM_PREFABS simply get no gem effect.
                if (gemPrefab == null)
                    continue;

                GameObject gemEffect = Instantiate(gemPrefab) as GameObject;
                gemEffect.transform.parent = gem;
                gemEffect.transform.localPosition = Vector3.zero;
                gemEffect.transform.localRotation = Quaternion.identity;

                MeshRenderer gemEffectMesh = gemEffect.GetComponentInChildren<MeshRenderer>();
                if (gemEffectMesh != null)
                {
                    // Uses the icon tint SetUpGems took from the item's attributes.
                    gemEffectMesh.material.SetColor("_AddColor", m_GemIcons[i].GetComponent<Image>().color);
                }
            }
        }
        VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.FX_Magic_Awakening_Particles, m_HeroLocator.position, new Vector3(0.6164f, 0.38f, 0.702f), 5f);
        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.rankUpSmall, m_RectAnchorSkillFX, new Vector3(), 5f);
        // Runs after the gem effects are parented, so they get the layer too.
        SetLayer(m_AwakeningFX);
    }

    void UnloadUnit(int classID)
    {
        // A no-op when either the ABM singleton or the character lookup is null.
        GSCharacter currCharacter = GSCharacter.ByClassID(classID);
        if (Singleton<ABM>.Instance != null && currCharacter != null)
        {
            Singleton<ABM>.Instance.unloadPrefabsAssetBundle(currCharacter.resourceName, true, false, true);
        }
    }

    void SetSelected(int index)
    {
        m_AwakeningStats.gameObject.SetActive(false);

        // Out-of-range indices are ignored, leaving the current model and index unchanged.
        if (index < 0 || index >= m_UnitListItems.Length)
            return;

        if (m_SelectedIndex >= 0 && m_SelectedIndex < m_UnitListItems.Length)
        {
        }

        m_SelectedIndex = index;

        // Clears any model or effect still under the locator before loading the new one.
        if (m_HeroLocator.childCount > 0)
        {
            foreach (Transform child in m_HeroLocator)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        // Base scale 0.35, multiplied by 2.15 on screens wider than 4:3; at 16:9 (about 1.78) it
        // becomes 0.7525.
        float scale = 0.35f;
        float aspect = (float)Screen.width / (float)Screen.height;
        if (aspect > 1.333f)
        {
            scale *= 2.15f;
        }

        int unitClassID = m_UnitListItems[m_SelectedIndex].GetUnitInfo().classID;
        // Keeps at most two bundles: selecting C while [A, B] are loaded unloads A and leaves [B,
        // C]. A class already in the list is moved to the end.
        if (m_LoadedUnits.Count >= MAX_LOADED_UNITS)
        {
            UnloadUnit(m_LoadedUnits[0]);
            m_LoadedUnits.RemoveAt(0);
        }
        if (m_LoadedUnits.Contains(unitClassID))
        {
            m_LoadedUnits.Remove(unitClassID);
        }
        m_LoadedUnits.Add(unitClassID);
        MenuModelLoader.Load3DModel(unitClassID, m_HeroLocator, Vector3.zero, Quaternion.Euler(0f, -30f, 0f), scale, GetComponentInParent<Canvas>().worldCamera, this.gameObject,
            (UnityEngine.GameObject go) =>
            {
            }, true);

        // Restores the locator yaw set in Initialize.
        m_HeroLocator.transform.localEulerAngles = new Vector3(0f, 275f, 0f);
    }

	public void ButtonUnitSelected(listItem_Unit unitListItem)
	{
		SetSelected(unitListItem.m_Index);
        SetUpGems();
	}

    public void ButtonCloseAwakeStats()
    {
        m_AwakeningStats.gameObject.SetActive(false);
    }

    public void ButtonAwaken()
    {
        int unitID = m_UnitListItems[m_SelectedIndex].GetUnitInfo().unitID;
        Character unit = BlitzHelper.currentUser.units[unitID];
        int craftingID = DB.AwakenDB.GetAwakeningCraftingID(unit.classID, unit.awakenedLevel + 1);

        // Fills the stats panel before the request; UnitsUpdated shows it once the new unit data
        // arrives.
        m_AwakeningStats.SetStats(unit, true);


        ServerManager.Instance.SendMSG_villageCraft(craftingID, "awakening", unitID, (respObj) =>
        {
            if (respObj != null && respObj.success)
            {
				// Add analytic
                var analyticEvent = new TrackingEvent("purchase_item");
                analyticEvent.Payload["action"] = "awaken";
                analyticEvent.Payload["hero"] = unit.displayName + " " + unit.name;
                analyticEvent.Payload["item_category"] = "awakening";
                analyticEvent.Payload["level"] = unit.level;
                // No currency is spent on awakening, so both spent fields are reported as zero.
                analyticEvent.Payload["crowns_spent"] = 0;
                analyticEvent.Payload["coins_spent"] = 0;
                Singleton<AnalyticsManager>.Instance.AddEvent(analyticEvent);

                if (onHeroesAwakened != null)
                    onHeroesAwakened(1);
            }
            else
            {
                foreach (GameObject obj in m_HiddenObjects)
                {
                    obj.SetActive(true);
                }
            }
        });

        // Hidden right after sending; the failure branch of the callback shows them again.
        foreach (GameObject obj in m_HiddenObjects)
        {
            obj.SetActive(false);
        }
    }

    bool UnitCanAwaken(Character unit)
    {
        int craftingID = DB.AwakenDB.GetAwakeningCraftingID(unit.classID, unit.awakenedLevel + 1);
        List<DB.CraftingDB.cRequirement> requirements = DB.CraftingDB.GetCraftingRequirement(craftingID);
        // Sums the required amounts per item ID, so two entries of one item needing 2 and 3 are
        // checked as 5 against the user's items.
        Dictionary<int, int> requiredItems = new Dictionary<int, int>();
        foreach (DB.CraftingDB.cRequirement req in requirements)
        {
            if (!requiredItems.ContainsKey(req.reqKey))
            {
                requiredItems.Add(req.reqKey, req.reqVal);
            }
            else
            {
                requiredItems[req.reqKey] += req.reqVal;
            }
        }
        if (BlitzHelper.currentUser.HasItems(requiredItems))
        {
			return true;	
        }
        return false;
    }

    void SetLayer(GameObject obj)
    {
        // Sets the layer on the object and, recursively, on every descendant.
        obj.layer = LayerMask.NameToLayer("character layer");
        foreach (Transform child in obj.transform)
        {
            SetLayer(child.gameObject);
        }
    }

    void HideEffects()
    {
        m_FXBAwakeButton.SetActive (false);
        m_FXSkill.SetActive (false);

        // Turns off every gem slot effect, including any that SetUpGems just enabled.
        for (int i = 0; i < m_GemFX.Length; i++)
        {
            m_GemFX[i].SetActive(false);
        }
    }

	// Update is called once per frame
	void Update () 
    {
        // The body runs once per countdown: after the timer drops to near zero it stays idle until
        // UnitsUpdated sets it again.
        if (m_AwakenTimer > Core.Util.EPSILON)
        {
            m_AwakenTimer -= Time.deltaTime;
            if (m_AwakenTimer <= Core.Util.EPSILON)
            {
                foreach (GameObject obj in m_HiddenObjects)
                {
                    obj.SetActive(true);
                }
                Animator charAnim = m_HeroLocator.GetComponentInChildren<Animator>();
                if (charAnim != null)
                {
                    // Only the first Animator found under the hero locator gets the buff flag.
                    charAnim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
                }

                if (m_AwakeningCharFX != null)
                {
                    Destroy( m_AwakeningCharFX );
                }
                m_AwakeningCharFX = Instantiate(m_AwakeningCharFXPrefab) as GameObject;
                m_AwakeningCharFX.transform.position = new Vector3(16.18f, 5034f, 24.93f);
                m_AwakeningCharFX.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
            }
        }
	}
}

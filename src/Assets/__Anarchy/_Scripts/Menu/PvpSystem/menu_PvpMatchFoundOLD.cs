/*
 * Older PvP team screen. DisplayMatchFound builds up to three enemy Characters and shows each in
 * the enemy scroll box. OnEnable fills the hero scroll box with every unit the user owns; clicking
 * one toggles it into one of three slots and loads its 3D model. Update enables the fight button
 * only while all three slots are filled. ButtonStartFight sends the start request without a
 * callback, and ServerAllowBattleStart launches the battle from the slot unit IDs. OnDisable
 * destroys the models and unloads the asset bundles of the classes loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DB;
using Core.UI;

public class menu_PvpMatchFoundOLD : GameMenu
{
    private ServerObjects.pvpOppData m_CurrentOppData;
    private List<Character> m_CurrentEnemyUnits;
    public Text m_TxtOppName;
    public Text m_TxtHead;
    public Image m_ImgButtonGlow;

    private bool m_MatchStarted = false;

    public Button m_ButtFight;

    /// <summary>
    /// Pairs a slot's chosen unit ID with the model spawned for it; an empty slot is null.
    /// </summary>
    public class DefenseSlot
    {
        public int m_UnitID;
        public GameObject m_Model;

        public DefenseSlot(int uID, GameObject model)
        {
            m_UnitID = uID;
            m_Model = model;
        }
    }

    /// <summary>
    /// Three team slots that Update checks, case by case, to switch the fight button.
    /// </summary>
    private DefenseSlot[] m_HeroObjects = new DefenseSlot[3];
    public float m_CharacterScale = 1.0f;
    public float m_MaxCharacterHeight = 4.0f;
    /// <summary>
    /// The model for slot i is placed at m_HeroPositions[i], so one entry is needed per slot.
    /// </summary>
    public readonly Vector3[] m_HeroPositions = new Vector3[]
    {
        new Vector3(-4.78f, -0.8f, 9.88f),
        new Vector3(-1.84f, -0.8f, 9.88f),
        new Vector3(0.41f, -0.8f, 9.88f)
    };

    // Scroll Boxes
    [SerializeField]
    private ScrollBox m_HeroScrollBox;
    [SerializeField]
    private ScrollBox m_EnemyScrollBox;

    /// <summary>
    /// Class IDs whose model bundles were loaded while open; the set keeps repeats out, so
    /// OnDisable unloads each bundle once.
    /// </summary>
    private HashSet<int> m_LoadedUnits = new HashSet<int>();

    /// <summary>
    /// Takes defenders first in pvpDefenders order, then other units in the order units.Keys
    /// enumerates, up to three in all.
    /// </summary>
    public void DisplayMatchFound(ServerObjects.pvpOppData oppDataa)
    {
        ServerObjects.pvpOppData oppData = oppDataa;
        m_CurrentOppData = oppData;
        m_TxtOppName.text = "user:" + oppData.userID;
        m_EnemyScrollBox.Clear();
        // Activating an inactive menu runs OnEnable, which clears the player's slots and rebuilds
        // the hero list.
        gameObject.SetActive(true);
        m_CurrentEnemyUnits = new List<Character>();
        List<int> activeUnitIDs = new List<int>();

        if(m_CurrentOppData.pvpDefenders != null && m_CurrentOppData.pvpDefenders.Length > 0)
        {
            foreach(int defNum in m_CurrentOppData.pvpDefenders)
            {
                if(m_CurrentOppData.units.ContainsKey(defNum))
                {
                    ServerObjects.pvpUnitObj obj = m_CurrentOppData.units[defNum];

                    GSCharacter gsChar = GSCharacter.ByClassID(obj.classID);

                    int totalExp = obj.exp;
                    Character c = Character.FromCharacter(gsChar, totalExp, obj.unitID);
                    m_CurrentEnemyUnits.Add(c);
                    listItem_Unit u = listItem_Unit.Instantiate(c, false, true);
                    m_EnemyScrollBox.AddItem(u.GetComponent<RectTransform>());
                    activeUnitIDs.Add(defNum);
                    // With three defenders found, the fill loop below adds nothing.
                    if (m_CurrentEnemyUnits.Count >= 3)
                    {
                        break;
                    }
                }
            }
        }

        // Fill remaining slots with non defenders
        foreach(int unitID in m_CurrentOppData.units.Keys)
        {
            if (activeUnitIDs.Contains(unitID))
                continue; // this character was already added so skip it
            if (m_CurrentEnemyUnits.Count >= 3)
            {
                break;
            }
            ServerObjects.pvpUnitObj obj = m_CurrentOppData.units[unitID];

            GSCharacter gsChar = GSCharacter.ByClassID(obj.classID);

            // Unlike defenders, which use their stored exp, these units get total exp derived from
            // level and rarity.
            int totalExp = GSLevelExperience.total(obj.level, gsChar.rarity);
            Character c = Character.FromCharacter(gsChar, totalExp, obj.unitID);
            m_CurrentEnemyUnits.Add(c);
            listItem_Unit u = listItem_Unit.Instantiate(c, false, true);
            m_EnemyScrollBox.AddItem(u.GetComponent<RectTransform>());
        }

        m_EnemyScrollBox.SetContentBoxScale(new Vector3(0.4f, 0.4f, 0.4f));
    }

    public void ButtonStartFight()
    {
        // Ignored with no opponent shown or after the first press; only OnEnable resets
        // m_MatchStarted.
        if(m_CurrentOppData == null || m_MatchStarted)
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        m_MatchStarted = true;
        m_ImgButtonGlow.gameObject.SetActive(false);
        // Stays off because Update re-enables the button only while m_MatchStarted is false.
        m_ButtFight.interactable = false;
        int[] defId = new int[m_HeroObjects.Length];
        for(int i = 0; i < m_HeroObjects.Length; i++)
        {
            defId[i] = m_HeroObjects[i].m_UnitID;
        }
        // No callback is given, so the battle starts only when ServerAllowBattleStart is called
        // with the granted pvp ID.
        ServerManager.Instance.SendMSG_pvpStartMatch(m_CurrentOppData.userID, null);
    }

    // Hero Selecting
    public void UnitSelected(listItem_Unit selectedUnit)
    {
        // A selected unit is taken out of its slot; any other goes to the first free slot. The
        // selected flag is set only once its model finishes loading.
        if(selectedUnit.IsSeleced())
        {
            selectedUnit.SetSelected(false);
            RemoveModelFromSlot(selectedUnit.GetUnitInfo().unitID);
        }
        else
        {
            AddToModelSlot(selectedUnit);
        }
    }

    private void AddToModelSlot(listItem_Unit aUnit)
    {
        // If every slot is taken, nothing happens.
        for(int i = 0; i < m_HeroObjects.Length; i++)
        {
            if (m_HeroObjects[i] == null)
            {
                // Play the sound for manually assigning a hero to the team
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

                int cID = aUnit.GetUnitInfo().classID;
                // Recorded by class ID so OnDisable can unload that class's bundle.
                m_LoadedUnits.Add(cID);
                Singleton<LoadingManager>.Instance.ShowSmallLoad();
                // The break below leaves i at this slot's index, and the callback captured i, so
                // the loaded model lands in slot i.
                MenuModelLoader.Load3DModel(
                    cID,
                    VillageManager.Instance.m_CharacterCamera,
                    m_HeroPositions[i],
                    Quaternion.Euler(0, 150.0f, 0),
                    0.525f,
                    this.GetComponentInParent<Canvas>().worldCamera,
                    gameObject,
                    (GameObject go) =>
                    {
                        Character c = aUnit.GetUnitInfo();
                        // The slot is filled only here, after loading; until then it stays null
                        // and the fight button stays off.
                        m_HeroObjects[i] = new DefenseSlot(c.unitID, go);
                        Singleton<LoadingManager>.Instance.HideSmallLoad();
                        aUnit.SetSelected(true);
                    },
                    true);
                break;
            }
        }
    }

    private void RemoveModelFromSlot(int unitID)
    {
        for(int i = 0; i < m_HeroObjects.Length; i++)
        {
            // Only the first slot holding this unit ID is freed and its model destroyed.
            if(m_HeroObjects[i] != null && m_HeroObjects[i].m_UnitID == unitID)
            {
                // Play the sound for manually removing a hero from the team
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

                Destroy(m_HeroObjects[i].m_Model);
                m_HeroObjects[i] = null;
                break;
            }
        }
    }

    /// <summary>
    /// Destroys every slot's model and empties all slots; used on both enable and disable.
    /// </summary>
    private void ClearHeroModels()
    {
        for (int i = 0; i < m_HeroObjects.Length; i++)
        {
            if (m_HeroObjects[i] != null)
            {
                Destroy(m_HeroObjects[i].m_Model);
                m_HeroObjects[i] = null;
            }
        }
    }

    void Update()
    {
        // isValid stays true only when every slot is filled.
        bool isValid = true;
        for (int i = 0; i < m_HeroObjects.Length; i++)
        {
            if (m_HeroObjects[i] == null)
            {
                isValid = false;
            }
        }
        // Button and glow change only when the state must flip; after the match starts they are
        // not turned back on.
        if (m_ButtFight.interactable && !isValid)
        {
            m_ImgButtonGlow.gameObject.SetActive(false);
            m_ButtFight.interactable = false;
        } else if(!m_ButtFight.interactable && isValid && !m_MatchStarted)
        {
            m_ImgButtonGlow.gameObject.SetActive(true);
            m_ButtFight.interactable = true;
        }
    }

    public void ServerAllowBattleStart(int pvpID)
    {
        // DisplayMatchFound must have built the enemy list before the server grants a battle.
        if (m_CurrentEnemyUnits == null || m_CurrentEnemyUnits.Count <= 0) 
        {
            Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
            return;
        }

        // The trophy count is stored now; the brawl rank is stored when GetBrawl's callback finds
        // the user.
        PlayerPrefs.SetInt("lastTrophyCount", BlitzHelper.currentUser.pvpTrophies);
        Singleton<BrawlManager>.Instance.GetBrawl(delegate (Brawl brawl) {
            if (brawl != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
                PlayerPrefs.SetInt("lastTournyRank", brawl.UserByID(BlitzHelper.currentUser.ID).rank);
        }, false);
        
        List<Character> player_team = new List<Character>();
        // The team follows slot order, and each slot ID must be a key in currentUser.units; the
        // cap of three matches the slot count.
        foreach(DefenseSlot ds in m_HeroObjects)
        {
            player_team.Add(BlitzHelper.currentUser.units[ds.m_UnitID]);
            if(player_team.Count >= 3)
            {
                break;
            }
        }
        
        BattleStart.StartMultBattle(player_team, m_CurrentEnemyUnits, pvpID, m_CurrentOppData, false);
    }

    void OnEnable()
    {
        // Each opening starts a fresh selection: the match flag is cleared, old models are
        // destroyed and the hero list is rebuilt.
        m_MatchStarted = false;
        ClearHeroModels();
        m_ImgButtonGlow.color = Color.blue;
        m_TxtHead.text = "CHOOSE TEAM";

        m_HeroScrollBox.Clear();
        foreach(Character c in BlitzHelper.currentUser.units.Values)
        {
            listItem_Unit unitItem = listItem_Unit.Instantiate(c, false, true);
            // unitItem is declared inside the loop body, so each listener passes its own item to
            // UnitSelected.
            unitItem.GetComponent<ButtonBehaviour>().onClick.AddListener(() =>
            {
                UnitSelected(unitItem);
            });
            m_HeroScrollBox.AddItem(unitItem.GetComponent<RectTransform>());
        }
        
        m_HeroScrollBox.SetContentBoxScale(new Vector3(0.83f, 0.83f, 1.0f));
        base.OnEnable();
    }

    void OnDisable()
    {
        ClearHeroModels();

        // Unloads the prefab bundle named by the resourceName of each class loaded.
        foreach(int cID in m_LoadedUnits)
        {
            Singleton<ABM>.Instance.unloadPrefabsAssetBundle(GSCharacter.ByClassID(cID).resourceName);
        }        

        base.OnDisable();
    }

    /// <summary>
    /// Sets the get-buff flag on the first Animator under the model; a null model or one without an
    /// Animator is ignored.
    /// </summary>
    private void PlayCharacterBuffAnim(GameObject go)
    {
        if(go == null)
        {
            return;
        }
        var anim = go.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            anim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
        }  
    }
}

/*
 * A developer options panel where most public methods are button handlers. Each handler either
 * sends a dev request through ServerManager.Instance (currency, items, keys, experience, stamina,
 * trophies, tournaments) or flips a static DevCheats flag and tints that flag's button green for
 * on and white for off. Awake wires the music and SFX buttons to step through the
 * AudioManager.VOLUMES indices stored in PlayerPrefs. Mass summoning runs as a coroutine that
 * chains add-item and summon requests one pair at a time. The gems button hides objToDisable, and
 * Update shows it again once the tempDisableTime countdown runs out.
 */
using com.ootii.Messages;
using Core.UI;
using DB;
using I2.Loc;
using Newtonsoft.Json;
using ServerObjects;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace dmUI
{
    public class menu_Options : GameMenu
    {
        /// <summary>
        /// Hidden in OnEnable when social authentication has not succeeded; nothing in this class
        /// shows it again.
        /// </summary>
        [SerializeField]
        private GameObject m_ButtonGameCenter;

        [SerializeField]
        private InputField m_InputDevSummonItemID;

        [SerializeField]
        private InputField m_InputDevSummonQ;

        [SerializeField]
        private Button m_DevSummonButton;

        public Text txtDebug;

        public Text txtFriendCheatVal;

        public Text txtUserID;

        public Text txtBuildNum;

        /// <summary>
        /// Seconds left before objToDisable is re-enabled; ButtonAddGems sets it to 10 and Update
        /// counts it down.
        /// </summary>
        private float tempDisableTime;

        public GameObject objToDisable;

        public GameObject m_ButtUnlockBattles;

        public GameObject m_buttUnlockAllUnits;

        public Image m_ButtCheatEasyCombat;

        public Image m_ButtCheatHardCombat;

        public Image m_ButtCheatToughHeroes;

        public Image m_ButtCheatFriendlyHeroes;

        public ButtonBehaviour m_ButtonMusic;

        public ButtonBehaviour m_ButtonSFX;

        /// <summary>
        /// Set for the whole run of massSummon so DevMassSummon cannot start a second, overlapping
        /// run.
        /// </summary>
        private bool isMassSummoning;

        public void Setup()
        {
        }

        public void ButtonGameCenter()
        {
            SocialManager.Instance.ShowAchievements();
        }

        public void ButtonAddExpItem()
        {
            List<ServerManager.AddItemObj> list = new List<ServerManager.AddItemObj>();
            list.Add(new ServerManager.AddItemObj(451, 50));
            list.Add(new ServerManager.AddItemObj(452, 50));
            list.Add(new ServerManager.AddItemObj(454, 50));
            list.Add(new ServerManager.AddItemObj(459, 50));
            ServerManager.Instance.SendMSG_addItems(list);
        }

        public void ButtonRestart()
        {
            StartSceneManager.RestartGame();
        }

        public void ButtonAddCoin(int amount)
        {
            ServerManager.Instance.SendMSG_dev_addCurrency(2, amount);
        }

        public void ButtonAddCrown(int amount)
        {
            ServerManager.Instance.SendMSG_dev_addCurrency(1, amount);
        }

        public void ButtonEmptyCoin()
        {
            ServerManager.Instance.SendMSG_dev_emptyCurrency(2);
        }

        public void ButtonEmptyCrown()
        {
            ServerManager.Instance.SendMSG_dev_emptyCurrency(1);
        }

        /// <summary>
        /// The quest list is refreshed only after the server acknowledges the forced daily-quest
        /// request, so the client shows the new set.
        /// </summary>
        public void ButtonGetNewQuests()
        {
            ServerManager.Instance.SendMSG_devForceGetDailyQuests(delegate
            {
                QuestManager.Instance.RefreshQuestList(null);
            });
        }
        /// <summary>
        /// Both input fields must hold integer text; int.Parse throws a FormatException on empty or
        /// non-numeric input and no coroutine is started.
        /// </summary>
        public void DevMassSummon()
        {
            if (!isMassSummoning)
            {
                StartCoroutine(massSummon(int.Parse(m_InputDevSummonItemID.text), int.Parse(m_InputDevSummonQ.text)));
            }
        }

        /// <summary>
        /// Runs q summons strictly in sequence: add one key item, summon with it from the callback,
        /// then wait for that summon's callback before the next round. For q = 3 that is three
        /// add/summon pairs, one after another; for q &lt;= 0 the loop is skipped and the button is
        /// re-enabled at once.
        /// </summary>
        private IEnumerator massSummon(int summonKeyItemID, int q)
        {
            isMassSummoning = true;
            int saveQ = q;
            m_DevSummonButton.interactable = false;
            bool isDone = false;
            while (q > 0)
            {
                isDone = false;
                // The summon is sent from inside the add-item callback so the key item exists on
                // the server before it is spent.
                ServerManager.Instance.SendMSG_addItem(summonKeyItemID, 1, delegate
                {
                    // The summon request needs the summon-key id, looked up from the item ID typed
                    // into the panel, not the item ID itself.
                    ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(summonKeyItemID).id, 1, delegate (ServerObj_Response resp2)
                    {
                        Dictionary<string, object> dictionary = new Dictionary<string, object>();
                        // Builds a JSON log of the summon result, with entries only for the lists
                        // the response actually carries.
                        if (resp2.itemsAdded != null)
                        {
                            string text = string.Empty;
                            foreach (itemsAddedObj itemsAdded in resp2.itemsAdded)
                            {
                                string text2 = text;
                                // An added item with ID 5 and quantity 2 appends "5, q 2".
                                text = text2 + itemsAdded.itemID + ", q " + itemsAdded.quantity;
                            }

                            dictionary.Add("ItemsAdded", text);
                        }

                        if (resp2.unitsAdded != null)
                        {
                            string text3 = string.Empty;
                            foreach (unitDataObj value in resp2.unitsAdded.Values)
                            {
                                text3 += value.classID;
                            }

                            dictionary.Add("ClassesAdded", text3);
                        }

                        string text4 = JsonConvert.SerializeObject(dictionary);
                        Debug.Log(text4);
                        isDone = true;
                    });
                });
                // Polls once per frame; the counter drops only after the summon callback sets
                // isDone.
                while (!isDone)
                {
                    yield return null;
                }

                q--;
            }

            m_DevSummonButton.interactable = true;
            isMassSummoning = false;
        }

        public void ButtonFrameRateCounter()
        {
            // Only one counter is created, so repeated presses do not stack counters in the scene.
            if (FindObjectOfType<DMDebugFPSCounter>() == null)
            {
                GameObject gameObject = new GameObject("FPSCounter");
                gameObject.AddComponent<DMDebugFPSCounter>();
            }
        }

        public void ButtonAddKeys()
        {
            // Random.value lies in [0, 1], so each press has roughly even odds of giving 2 of item
            // 201 or 2 of item 202.
            if (UnityEngine.Random.value > 0.5f)
            {
                ServerManager.Instance.SendMSG_addItem(201, 2);
            }
            else
            {
                ServerManager.Instance.SendMSG_addItem(202, 2);
            }
        }

        /// <summary>
        /// Tough and friendly hero cheats toggle independently of each other and of the
        /// combat-difficulty cheats.
        /// </summary>
        public void ButtonToughHeroesToggle()
        {
            DevCheats.devToughHeroes = !DevCheats.devToughHeroes;
            if (DevCheats.devToughHeroes)
            {
                m_ButtCheatToughHeroes.color = Color.green;
            }
            else
            {
                m_ButtCheatToughHeroes.color = Color.white;
            }
        }

        public void ButtonFriendlyHeroesToggle()
        {
            DevCheats.devFriendlyHeroes = !DevCheats.devFriendlyHeroes;
            if (DevCheats.devFriendlyHeroes)
            {
                m_ButtCheatFriendlyHeroes.color = Color.green;
            }
            else
            {
                m_ButtCheatFriendlyHeroes.color = Color.white;
            }
        }

        /// <summary>
        /// Easy and hard combat exclude each other: turning on one clears the other flag and
        /// whitens its button first.
        /// </summary>
        public void ButtonEasyCombatToggle()
        {
            DevCheats.devHardCombat = false;
            m_ButtCheatHardCombat.color = Color.white;
            DevCheats.devEasyCombat = !DevCheats.devEasyCombat;
            if (DevCheats.devEasyCombat)
            {
                m_ButtCheatEasyCombat.color = Color.green;
            }
            else
            {
                m_ButtCheatEasyCombat.color = Color.white;
            }
        }

        public void ButtonHardCombatToggle()
        {
            DevCheats.devEasyCombat = false;
            m_ButtCheatEasyCombat.color = Color.white;
            DevCheats.devHardCombat = !DevCheats.devHardCombat;
            if (DevCheats.devHardCombat)
            {
                m_ButtCheatHardCombat.color = Color.green;
            }
            else
            {
                m_ButtCheatHardCombat.color = Color.white;
            }
        }

        /// <summary>
        /// Gathers keys in one batch: every battle's needKey, plus each non-zero cutscene hideKey
        /// the current user lacks (all non-zero ones when there is no current user).
        /// </summary>
        public void UnlockAllBattles()
        {
            m_ButtUnlockBattles.SetActive(false);
            List<int> list = new List<int>();
            foreach (int key in BattleDB.GetAllBattles().Keys)
            {
                list.Add(BattleDB.GetAllBattles()[key].needKey);
            }

            foreach (StoryDB.BattleStory allCutscene in StoryDB.GetAllCutscenes())
            {
                if (allCutscene.hideKey != 0 && (BlitzHelper.currentUser == null || !BlitzHelper.currentUser.keys.ContainsKey(allCutscene.hideKey)))
                {
                    list.Add(allCutscene.hideKey);
                }
            }

            // Skips the request when there is nothing to add.
            if (list.Count > 0)
            {
                ServerManager.Instance.SendMSG_addKeys(list.ToArray(), true);
            }
        }

        public void GetAllPets()
        {
            // Sends one of every pet item in a single batched request.
            ServerManager.Instance.SendMSG_addItems(GSStaticData<GSPet>.data.Values.Select((GSPet x) => new ServerManager.AddItemObj(x.itemID, 1)).ToList());
        }

        public void ButtonAddHeroPieces(int amount)
        {
            List<ServerManager.AddItemObj> list = new List<ServerManager.AddItemObj>();
            foreach (Item allItem in ItemDB.GetAllItems())
            {
                // Each item of category 11 is granted in the requested amount, all in one request.
                if (allItem.category == 11)
                {
                    list.Add(new ServerManager.AddItemObj(allItem.ID, amount));
                }
            }

            ServerManager.Instance.SendMSG_addItems(list);
        }

        /// <summary>
        /// Grants one of each category-3 item whose linked class is a known, visible character,
        /// plus 500 of every category-11 item, in one batched request.
        /// </summary>
        public void ButtonAddAllUnits()
        {
            m_buttUnlockAllUnits.SetActive(false);
            List<ServerManager.AddItemObj> list = new List<ServerManager.AddItemObj>();
            // Class IDs of all characters, used to filter the category-3 items below.
            List<int> list2 = new List<int>(GSStaticData<GSCharacter>.data.Count);
            foreach (GSCharacter value in GSStaticData<GSCharacter>.data.Values)
            {
                list2.Add(value.classID);
            }

            foreach (Item allItem in ItemDB.GetAllItems())
            {
                if (allItem.category == 3)
                {
                    // Reads the linked class ID from the item's first attribute, so every
                    // category-3 item must have at least one attribute.
                    int val = ItemDB.GetItemAttributes(allItem.ID)[0].val1;
                    if (list2.Contains(val) && GSCharacter.ByClassID(val).visible)
                    {
                        list.Add(new ServerManager.AddItemObj(allItem.ID, 1));
                    }
                }
            }

            foreach (Item allItem2 in ItemDB.GetAllItems())
            {
                if (allItem2.category == 11)
                {
                    list.Add(new ServerManager.AddItemObj(allItem2.ID, 500));
                }
            }

            ServerManager.Instance.SendMSG_addItems(list);
            m_buttUnlockAllUnits.SetActive(false);
        }

        /// <summary>
        /// Refills stamina up to the current maximum.
        /// </summary>
        public void ButtonDevStamina()
        {
            ServerManager.Instance.SendMSG_devRefillStamina(1, StaminaManager.Instance.GetStaminaMax());
        }

        /// <summary>
        /// Each press adds 500, and the value wraps to 0 once it passes 30000: 30000 is kept, the
        /// next press gives 30500 and resets to 0.
        /// </summary>
        public void ButtonDevFriendship()
        {
            DevCheats.devFriendBoost += 500;
            if (DevCheats.devFriendBoost > 30000)
            {
                DevCheats.devFriendBoost = 0;
            }

            txtFriendCheatVal.text = "friend boost \n" + DevCheats.devFriendBoost;
        }

        /// <summary>
        /// Also hides objToDisable for 10 seconds; Update shows it again.
        /// </summary>
        public void ButtonAddGems()
        {
            List<ServerManager.AddItemObj> list = new List<ServerManager.AddItemObj>();
            tempDisableTime = 10f;
            objToDisable.SetActive(false);
            foreach (Item allItem in ItemDB.GetAllItems())
            {
                if (allItem.category == 13)
                {
                    list.Add(new ServerManager.AddItemObj(allItem.ID, 500));
                }
            }

            // The request is sent only when at least one category-13 item exists.
            if (list.Count > 0)
            {
                ServerManager.Instance.SendMSG_addItems(list);
            }
        }

        /// <summary>
        /// Does nothing at account level 50 or above; otherwise sends ExpToLevel(level + 1) as the
        /// experience amount.
        /// </summary>
        public void ButtonAdd1PlayerLevel()
        {
            int accountLevel = AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp);
            if (accountLevel >= 50)
            {
                return;
            }

            long num = AccountLevelDB.ExpToLevel(accountLevel + 1);
            ServerManager.Instance.SendMSG_giveUserExp(num);
        }

        public void ButtonAdd10PlayerLevels()
        {
            int accountLevel = AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp);
            // The target level is capped at 50: from level 45 the target is 50, not 55. The
            // Mathf.Max keeps the amount from going below zero.
            long num = (long)Mathf.Max(0f, AccountLevelDB.ExpToLevel(Mathf.Min(accountLevel + 10, 50)));
            // A zero amount sends no request.
            if (num != 0)
            {
                ServerManager.Instance.SendMSG_giveUserExp(num);
            }
        }

        /// <summary>
        /// After a successful generation the current PVP tournament is re-fetched so the client
        /// sees the new one.
        /// </summary>
        public void ButtonDevGeneratePVP()
        {
            ServerManager.Instance.SendMSG_devGenerateTournament(delegate (ServerObj_Response resp)
            {
                Debug.LogWarning("tourny's generated");
                if (resp.success)
                {
                    ServerManager.Instance.SendMSG_getCurrentPVPTournament(null, true);
                }
            });
        }

        public void ButtonDevSimulateTouranmentCompetition()
        {
            if (BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("pvp"))
            {
                return;
            }
        }

        public void ButtonAddEggs()
        {
            List<ServerManager.AddItemObj> list = new List<ServerManager.AddItemObj>();
            list.Add(new ServerManager.AddItemObj(20011, 1));
            list.Add(new ServerManager.AddItemObj(20012, 1));
            list.Add(new ServerManager.AddItemObj(20013, 1));
            list.Add(new ServerManager.AddItemObj(20014, 1));
            list.Add(new ServerManager.AddItemObj(20015, 1));
            ServerManager.Instance.SendMSG_addItems(list);
        }

        /// <summary>
        /// Indexes outside AudioManager.VOLUMES are ignored; otherwise the volume is set and the
        /// button label refreshed to the new level.
        /// </summary>
        public void ChangeMusicVolume(int index)
        {
            if (index < 0 || index >= AudioManager.VOLUMES.Length)
            {
                return;
            }

            Singleton<AudioManager>.Instance.SetMusicVolume(index);
            m_ButtonMusic.GetComponentInChildren<Text>().text = Singleton<AudioManager>.Instance.CurrentMusicLevel();
        }

        public void ChangeSFXVolume(int index)
        {
            if (index < 0 || index >= AudioManager.VOLUMES.Length)
            {
                return;
            }

            Singleton<AudioManager>.Instance.SetSFXVolume(index);
            m_ButtonSFX.GetComponentInChildren<Text>().text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
        }

        /// <summary>
        /// Each press advances the saved index by one, modulo the VOLUMES length. With 4 levels and
        /// saved index 3, the next index is 0. PlayerPrefs.GetInt returns 0 when nothing is saved.
        /// </summary>
        private void Awake()
        {
            m_ButtonMusic.onClick.AddListener(delegate
            {
                ChangeMusicVolume((PlayerPrefs.GetInt(AudioManager.GAME_MUSICVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
            });
            m_ButtonSFX.onClick.AddListener(delegate
            {
                ChangeSFXVolume((PlayerPrefs.GetInt(AudioManager.GAME_SFXVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
            });
            // Initial labels reflect the current levels before any press.
            m_ButtonMusic.GetComponentInChildren<Text>().text = Singleton<AudioManager>.Instance.CurrentMusicLevel();
            m_ButtonSFX.GetComponentInChildren<Text>().text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
        }

        public void DevPVPAddTrophies(int t)
        {
            ServerManager.Instance.SendMSG_dev_addTrophies(t);
        }

        public void ButtonChangeAccountName()
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            // Setup runs in the async callback, only once the account-name menu has loaded.
            VillageManager.Instance.OpenMenuAsync<menu_AccountName>(VillageManager.MenuType.Menu_AccountName, delegate (menu_AccountName menu)
            {
                menu.Setup();
            });
        }

        public void MenuTest2()
        {
        }

        /// <summary>
        /// Requests the daily reward first and opens the daily rewards menu only from that
        /// request's callback.
        /// </summary>
        public void MenuTest()
        {
            ServerManager.Instance.SendMSG_getDailyReward(delegate
            {
                VillageManager.Instance.OpenMenuAsync<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards, delegate (menu_DailyRewards menu)
                {
                    menu.Setup();
                });
            });
        }

        public void DevTest1()
        {
            ServerManager.Instance.SendMSG_DEV_resetCache();
        }

        public void DevSocialLogin()
        {
            SocialManager.Instance.Authenticate(delegate (bool success)
            {
                Debug.Log((!success) ? "Authentication failed" : "Authentication successful");
            });
        }

        public void DevShowLeaderBoard()
        {
            Social.Active.ShowLeaderboardUI();
        }

        public void DevSocialDoAchivement()
        {
            Social.ReportProgress("ACHIEVEMENT_ID", 100.0, delegate (bool success)
            {
                Debug.LogWarning("achievements success: " + success);
            });
        }

        public void DevSocialShowAchivements()
        {
            Social.ShowAchievementsUI();
        }

        public void DevLinkAccount()
        {
            ServerManager.Instance.SendMSG_checkLinkedAccounts("GP", "g1234567", delegate (ServerObj_Response resp)
            {
                Debug.LogWarning("resp" + resp.success);
            });
        }

        /// <summary>
        /// Refreshes the user and build labels on each enable. Of the cheat buttons, only the
        /// easy-combat one is re-tinted here from DevCheats.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            txtUserID.text = "user: " + BlitzHelper.currentUser.ID;
            txtBuildNum.text = "build: " + Application.version;
            if (!SocialManager.Instance.authenticationSuccessful)
            {
                m_ButtonGameCenter.SetActive(false);
            }

            if (DevCheats.devEasyCombat)
            {
                m_ButtCheatEasyCombat.color = Color.green;
            }
            else
            {
                m_ButtCheatEasyCombat.color = Color.white;
            }
        }

        /// <summary>
        /// Update runs only while this component is enabled, so the countdown pauses while the
        /// panel is inactive.
        /// </summary>
        private void Update()
        {
            if (tempDisableTime > 0f)
            {
                tempDisableTime -= Time.deltaTime;
                // Fires once, on the frame the countdown crosses zero.
                if (tempDisableTime <= 0f)
                {
                    objToDisable.SetActive(true);
                }
            }
        }
    }
}

/*
 * Holds story records deserialized from the StoryDB text asset and picks the one to show for a
 * battle wave, the village or a tutorial. Each lookup loads the list on first use. Stories match
 * on battleID, group and spawnOn, and some lookups also gate on the current user's keys through
 * ValidateKeys. During the intro tutorial, IntroTutorialManager's queued stories are searched
 * before the main list, and GetStoryEntry removes a queued match once it returns it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class StoryDB
    {
        /// <summary>
        /// Values 0, 1 and 2 are compared with BattleStory.spawnOn by casting, so their order must
        /// stay in step with the data.
        /// </summary>
        public enum storyType
        {
            battleBefore,
            battleAfter,
            villageWorldMap
        };

        [System.Serializable]
        public class BattleStory
        {
            public int ID;
            public int battleID;
            public int group;
            public int spawnOn; //before battle/after battle
            public int showKey; //show story key
            public int hideKey; //hide story key
            /// <summary>
            /// Null here makes CheckForVillageStory and BattleWaveHasPreCutscene skip the story.
            /// </summary>
            public BattleStoryEntry[] storyEntry;

            public BattleStory(
                    int ID,
                    int battleID,
                    int group,
                    int spawnOn,
                    int showKey,
                    int hideKey,
                    BattleStoryEntry[] storyEntry)
            {
                this.ID = ID;
                this.battleID = battleID;
                this.group = group;
                this.storyEntry = storyEntry;
                this.spawnOn = spawnOn;
                this.showKey = showKey;
                this.hideKey = hideKey;
            }

            /// <summary>
            /// True when currentUser is null; otherwise the user must hold showKey (or showKey is
            /// 0) and must not hold hideKey. Example: showKey 0, hideKey 12 shows the story until
            /// the user gains key 12.
            /// </summary>
            public bool ValidateKeys()
            {
                if (BlitzHelper.currentUser == null)
                {
                    return true;
                }

                return (BlitzHelper.currentUser.keys.ContainsKey(showKey) || showKey == 0) && !BlitzHelper.currentUser.keys.ContainsKey(hideKey); 
            }
        }

        [System.Serializable]
        public class BattleStoryEntry
        {
            public int group; // for use simultaneously on the screen
            public int avatarID;
            public int darkBGEnabled;
            public int order; // sorting order for battle stories within a group key

            public string txt;
            public string bgID;
            public string floatingImage; //using full paths - ex: Backgrounds/bg.JPG
            public string focusObject;//in form of grandParent/parent/objName  which dictates which object to 'spotlight' (free float other UI)

            public int orientation = -1; //int of the enum below

            public PopupOrientation popupOrientation =  PopupOrientation.BottomLeft;
            public float focusScale = 1f;


            public enum PopupOrientation
            {
                BottomLeft,
                BottomRight,
                UpperLeft,
                UpperRight,
                Center
            }
        }

        /// <summary>
        /// Null until Init; every lookup below loads it on first use.
        /// </summary>
        private static List<BattleStory> s_BattleStorys;

        //this handles bundle directory structure - sprites/bgs  and sprites/avatars
        public static readonly string s_UnitAvatarsPath =   "Sprites/StoryAvatars/";
        public static readonly string s_BackgroundsPath =   "Sprites/StoryBGs/";

        public static void InitFromEditor()
        {
        }

        /// <summary>
        /// Replaces the whole list with a fresh deserialization of StoryDB.
        /// </summary>
        public static void Init()
        {
            TextAsset asset = DBFileHelper.TestLoadFromAB("StoryDB");
            ObjectSerializer<List<BattleStory>> serializer = new ObjectSerializer<List<BattleStory>>();
            s_BattleStorys = serializer.GetSerializedObjectFromTextAsset(asset);

        }

        static void InitFromJSON()
        {

        }

        /// <summary>
        /// Returns a new list each call holding stories with spawnOn 2, the value of
        /// storyType.villageWorldMap; keys and entries are not checked.
        /// </summary>
        public static List<BattleStory> GetAllCutscenes()
        {
            if (s_BattleStorys == null)
            {
                Init();
            }
            List<BattleStory> all = new List<BattleStory>();
            foreach (BattleStory item in s_BattleStorys)
            {
                if (item.spawnOn == 2)
                {
                   all.Add(item);
                }
            }
            return all;
        }

        /// <summary>
        /// First story in data order whose spawnOn equals st, passing key checks and having
        /// entries; null when there is no current user or no match.
        /// </summary>
        public static BattleStory CheckForVillageStory(storyType st)
        {
            if (s_BattleStorys == null)
            {
                Init();
            }
            foreach (BattleStory item in s_BattleStorys)
            {
                if (BlitzHelper.currentUser!=null && item.spawnOn == (int)st && item.ValidateKeys() && item.storyEntry != null){
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The tutorial queue is checked without key checks, then the main list with them; nothing
        /// is removed, so a later GetStoryEntry with the same arguments still finds the queued
        /// story.
        /// </summary>
        public static bool BattleWaveHasPreCutscene(int battleID, int group, int beforeAfter)
        {
            if (s_BattleStorys == null)
            {
                Init();
            }

            //extra check for these
            if (IntroTutorialManager.isTutorial)
            {
                foreach (BattleStory item in IntroTutorialManager.queuedBattleStories)
                {
                    if (item.battleID == battleID
                        && item.group == group
                        && item.spawnOn == beforeAfter
                        && item.storyEntry != null
                        )
                    {
                        return true;
                    }
                }
            }

            foreach (BattleStory item in s_BattleStorys)
            {
                if (item.battleID == battleID
                    && item.group == group
                    && item.spawnOn == beforeAfter
                    && item.storyEntry != null
                    && item.ValidateKeys()
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike BattleWaveHasPreCutscene, this ignores keys and null entries, so the two can
        /// disagree for the same arguments.
        /// </summary>
        public static BattleStory GetStoryEntry (int battleID, int group, int beforeAfter)
        {
            if (s_BattleStorys == null)
            {
                Init();
            }

            //
            //remove from tutorial list (used once and you're done)
            //
            if (IntroTutorialManager.isTutorial)
            {
                BattleStory node = null;
                foreach (BattleStory item in IntroTutorialManager.queuedBattleStories)
                {
                    if (item.battleID == battleID
                        && item.group == group
                        && item.spawnOn == beforeAfter
                        )
                    {
                        node = item;
                        break;
                    }
                }
                // Removing here makes a queued tutorial story come back only once; the next call
                // with the same arguments falls through to the main list.
                if (node!=null){
                    IntroTutorialManager.queuedBattleStories.Remove(node);
                    return node;
                }
            }

            foreach (BattleStory item in s_BattleStorys)
            {
                if (item.battleID == battleID
                    && item.group == group
                    && item.spawnOn == beforeAfter
                )
                {
                    return item;
                }
            }
            return null; //failed, battleID/group/order and such off
        }

        /// <summary>
        /// Shows the story tied to a named battle unless that battle's winKey is already held.
        /// Returns true only when a popup opens, and then onComplete runs when the popup finishes;
        /// on every false path onComplete runs at once, so callers get it on both paths.
        /// </summary>
        public static bool DoTutorialStoryIfNotDone(string name, System.Action onComplete = null)
        {
            if (s_BattleStorys == null)
            {
                Init();
            }

            BattleDB.BattleDBItem dat = BattleDB.GetBattleByName(name);
            if (dat == null)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                return false;
            }
            int complKey = dat.winKey;
            if (BlitzHelper.currentUser.keys.ContainsKey(complKey))
            {
                //already done tutorial
                if (onComplete != null)
                {
                    onComplete();
                }
                return false;
            }
            BattleStory toReturn = null;
            // The chosen story is the first whose hideKey equals the battle's winKey, so
            // ValidateKeys rejects it once that battle is won.
            foreach (BattleStory item in s_BattleStorys)
            {
                if (item.hideKey == complKey)
                {
                    toReturn = item;
                    break;
                }
            }
            if (toReturn == null)
            {//not done, couldn't find battle story
                if (onComplete != null)
                {
                    onComplete();
                }
                return false;
            }
            PopupManager.Instance().NewStoryPopup(toReturn, delegate
            {
                if (onComplete != null)
                {
                    onComplete();                   
                }
            });
            return true;
        }

    }
}

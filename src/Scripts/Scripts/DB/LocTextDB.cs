using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class LocTextDB
    {
        /// <summary>
        /// textID maps to a dictionary from langCode to the localized string.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> s_TextValues;
        public static Dictionary<string, List<Dictionary<string, string>>> s_LocTextData = null;

        public static void initFromEditor()
        {
        }   // LocTextDB.initFromEditor()

        /// <summary>
        /// Default initialization for the Localized Text DB
        /// </summary>
        public static void init()
        {
            // get our Localized Text data pack
            TextAsset binText = DBFileHelper.TestLoadFromAB("LocTextDB");
            ObjectSerializer<Dictionary<string, List<Dictionary<string, string>>>> osc = new ObjectSerializer<Dictionary<string, List<Dictionary<string, string>>>>();
            s_LocTextData = osc.GetSerializedObjectFromTextAsset(binText);
            s_TextValues = new Dictionary<string, Dictionary<string, string>>();
            
            // The data must contain a "textValues" list, or the indexer throws
            // KeyNotFoundException. Each row needs textID, langCode and textString.
            foreach (Dictionary<string, string> localizedString in s_LocTextData["textValues"])
            {
                if (!s_TextValues.ContainsKey(localizedString["textID"]))
                {
                    s_TextValues.Add(localizedString["textID"], new Dictionary<string, string>());
                }

                // add our textString to the Loc Dictionary
                s_TextValues[localizedString["textID"]].Add(localizedString["langCode"], localizedString["textString"]);
            }   // end foreach( locText local )
        }   // LocTextDB.init()

        static void initFromJSON()
        {
        }

        /// <summary>
        /// Every miss returns the visible string "text error!" rather than null, so the UI shows
        /// the problem instead of failing.
        /// </summary>
        public static string getLocText(string textID, string langCode)
        {
            //check to make sure loctext is initialized, if not, init it
            if (s_TextValues == null)
            {
                init();
            }

            // Checked again because init can leave the cache unset if the load fails.
            if (s_TextValues == null)
            {
                Debug.LogError("localized text not initialized");
                return "text error!";
            }
            else
            {
                //check to make sure textID is correct
                if (!s_TextValues.ContainsKey(textID))
                {
                    Debug.LogError("could not find localized textID " + textID);
                    return "text error!";
                }
            }
            
            //check to make sure langCode is correct
            if (!s_TextValues[textID].ContainsKey(langCode))
            {
                Debug.LogError("could not find localized language [" + langCode + "] for text ID " + textID);
                return "text error!";
            }

            return s_TextValues[textID][langCode];
        }
    }   // LocTextDB class
}   // DB namespace

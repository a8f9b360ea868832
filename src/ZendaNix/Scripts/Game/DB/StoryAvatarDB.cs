/*
 * Looks up story avatar records by ID from a list deserialized from the StoryAvatarDB text asset.
 * The list loads on the first lookup, and Init can be called again to reload it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class StoryAvatarDB
    {
        [System.Serializable]
        public class StoryAvatarObj
        {
            public int ID;
            public string resourceName;//what to look for in res
            public string displayName;//what to attach
            public float offset;
        }

        private static List<StoryAvatarObj> s_StoryAvatars = null;

        public static void InitFromEditor()
        {
        }

        public static void Init()
        {

            TextAsset asset = DBFileHelper.TestLoadFromAB("StoryAvatarDB");
            ObjectSerializer<List<StoryAvatarObj>> serializer = new ObjectSerializer<List<StoryAvatarObj>>();

            s_StoryAvatars = serializer.GetSerializedObjectFromTextAsset(asset);

        }

        static void InitFromJSON()
        {
        }

        /// <summary>
        /// Linear scan returning the first record with the ID, or null; records sharing an earlier
        /// one's ID are never returned.
        /// </summary>
        public static StoryAvatarObj GetStoryAvatar(int ID)
        {
            if (s_StoryAvatars == null)
            {
                Init();
            }

            foreach (StoryAvatarObj data in s_StoryAvatars)
            {
                if (data.ID == ID)
                    return data;
            }
            return null;
        }
    }
}

/*
 * Side-quest state from ServerObj_Response.sideQuests, all fields integers.
 */
namespace ServerObjects
{
    public class UserSideQuest
    {
        public int userSideQuestID;
        public int sideQuestID;
        public int endTs;
        public int collected;
        public int won;
    }
}

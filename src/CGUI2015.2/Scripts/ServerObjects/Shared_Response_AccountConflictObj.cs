/*
 * Details of a conflicting account, sent in the response's accountConflicts field.
 */
namespace ServerObjects
{
    public class AccountConflictObj
    {
        public int userID;
        public int level;
        public string platform;
        public string platformID;
        public string username;
        public string password;
    }
}

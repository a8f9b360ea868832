// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Google Play / Game Center): nobody is
// signed in; sign-in answers false, reports answer failure and the native screens show nothing.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    class SignedOutUser : ILocalUser
    {
        public string id { get { return "0"; } }
        public string userName { get { return "Uninitialized"; } }
        public bool authenticated { get { return false; } }
        public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
    }

    class SignedOutPlatform : ISocialPlatform
    {
        public ILocalUser localUser { get; } = new SignedOutUser();
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using SocialPlatforms;

    public static class Social
    {
        public static ISocialPlatform Active { get; } = new SignedOutPlatform();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
    }
}

// Stand-in for the Unity engine's Social API (plain, not the real engine): Social routes to Social.Active, by
// default a local platform whose user is not signed in and that answers false to every report.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowLeaderboardUI();
        void ShowAchievementsUI();
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        /// <summary>
        /// This user can never sign in, because authenticated is fixed at false and there is no
        /// Authenticate, whereas Unity's ILocalUser offers Authenticate to sign in.
        /// </summary>
        class LocalUser : ILocalUser
        {
            public string userName { get { return ""; } }
            public string id { get { return "0"; } }
            public Texture2D image { get { return null; } }
            public bool authenticated { get { return false; } }
        }

        class LocalPlatform : ISocialPlatform
        {
            readonly LocalUser _user = new LocalUser();
            public ILocalUser localUser { get { return _user; } }
            public void ShowLeaderboardUI() { Console.WriteLine("[social] leaderboards: not signed in"); }
            public void ShowAchievementsUI() { Console.WriteLine("[social] achievements: not signed in"); }
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
            public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        }

        static ISocialPlatform _active;
        /// <summary>The platform every call goes to; the Google Play stand-in's Activate() sets it.</summary>
        public static ISocialPlatform Active
        {
            get { return _active ?? (_active = new LocalPlatform()); }
            set { _active = value; }
        }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        internal static void Reset() { _active = null; }
    }
}

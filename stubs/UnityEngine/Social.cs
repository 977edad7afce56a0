// Stand-in for the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms): leaderboards and
// achievements of a local player. Authenticate signs the local user in; scores and achievement progress
// reported while signed in are kept in public static collections; callbacks run at once.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback(true);
            }
        }

        class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }

        static readonly LocalUser user = new LocalUser();

        // Leaderboard id and score, in the order reported.
        public static readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();
        // Achievement id and its highest reported progress (percent).
        public static readonly Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();

        public static ILocalUser localUser
        {
            get { return user; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated)
                ReportedScores.Add(new KeyValuePair<string, long>(board, score));
            callback(user.authenticated);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (user.authenticated)
            {
                double old;
                AchievementProgress.TryGetValue(achievementID, out old);
                AchievementProgress[achievementID] = Math.Max(old, progress);
            }
            callback(user.authenticated);
        }

        // The achievement ids the platform defines; Play Games sets them when activated.
        internal static string[] definedAchievements = new string[0];

        // Every achievement the platform defines with its reported progress (0 where none), as Play Games answers.
        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(definedAchievements.Select(id => (IAchievement)new Achievement { id = id, percentCompleted = AchievementProgress.GetValueOrDefault(id) }).ToArray());
        }

        // The platform's own screens: none here; how often each was asked for is counted.
        public static int AchievementsUIShown, LeaderboardUIShown;

        public static void ShowAchievementsUI()
        {
            AchievementsUIShown++;
        }

        public static void ShowLeaderboardUI()
        {
            LeaderboardUIShown++;
        }
    }
}

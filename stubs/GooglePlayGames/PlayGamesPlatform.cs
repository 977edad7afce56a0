// Stand-in for the Google Play Games plugin for Unity (namespace GooglePlayGames): signs in through the
// stand-in's Social local user, so the scores and achievements the game reports land in Social's lists,
// and answers Social.LoadAchievements with the achievements the host hands it.
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

        // The game's achievement ids as the Play console holds them; the host hands them over.
        public static string[] Achievements = new string[0];

        // Makes the plugin Social's platform: LoadAchievements answers with Achievements.
        public static PlayGamesPlatform Activate()
        {
            Social.definedAchievements = Achievements;
            return Instance;
        }

        // Signs the local user in, silently or not, and calls back with the outcome.
        public void Authenticate(Action<bool> callback, bool silent)
        {
            Social.localUser.Authenticate(callback);
        }

        public bool IsAuthenticated()
        {
            return Social.localUser.authenticated;
        }
    }
}

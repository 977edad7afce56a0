// Stand-in for the Google Play Games plugin for Unity (namespace GooglePlayGames): signs in through the
// stand-in's Social local user, so the scores and achievements the game reports land in Social's lists.
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

        // True once Activate was called (the plugin would then be Social's platform).
        public static bool Activated { get; private set; }

        public static PlayGamesPlatform Activate()
        {
            Activated = true;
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

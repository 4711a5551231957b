// Stand-in for Google Play Games services: sign-in and leaderboards answer at once (signed in) and print each request.
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform _instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        public static void Activate()
        {
            Debug.Log("[PlayGames] Activate");
        }

        /// <summary>
        /// This stub always answers at once that the user is signed in, while the real call can
        /// fail or finish later.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("[PlayGames] Authenticate: signed in");
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log($"[PlayGames] ReportScore {score} to leaderboard {board}");
            callback(true);
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            Debug.Log($"[PlayGames] ShowLeaderboardUI {leaderboardId}");
        }
    }
}

using System;
using UnityEngine;

namespace BrilaBex {
    /// <summary>
    /// The rating prompt after a game. It shows only past the delay after launch, past the
    /// cooldown since its last display (kept in PlayerPrefs, in wall-clock time, so it spans
    /// sessions) and once enough games were played in all (also kept). A minimum of 0 games never
    /// shows it. The prompt is the store's rating dialog, which is not here: it is printed instead.
    /// </summary>
    public class AppRater {
        const string PREFS_GAMES_PLAYED = "CalraVo.AppRater.GamesPlayed";
        const string PREFS_LAST_SHOWN = "CalraVo.AppRater.LastShownTicks";

        string _bundleId;
        int _delayAfterLaunchInSeconds;
        int _postponeCooldownInSeconds;
        int _minimumNumberOfGamesPlayed;

        public AppRater () {
            InternalEvents.OnGamePlayed += OnGamePlayed;
        }

        /// <summary>
        /// The Apple id is for the iOS store page; this build serves Android, which uses the
        /// bundle id.
        /// </summary>
        public void Initialize (string appleStoreId, string bundleId, int delayAfterLaunchInSeconds, int postponeCooldownInSeconds, int minimumNumberOfGamesPlayed) {
            _bundleId = bundleId;
            _delayAfterLaunchInSeconds = delayAfterLaunchInSeconds;
            _postponeCooldownInSeconds = postponeCooldownInSeconds;
            _minimumNumberOfGamesPlayed = minimumNumberOfGamesPlayed;
        }

        void OnGamePlayed (int score, bool newBest) {
            PlayerPrefs.SetInt(PREFS_GAMES_PLAYED, PlayerPrefs.GetInt(PREFS_GAMES_PLAYED, 0) + 1);
            PlayerPrefs.Save();
        }

        public void TryToShow () {
            if (_minimumNumberOfGamesPlayed <= 0
                || PlayerPrefs.GetInt(PREFS_GAMES_PLAYED, 0) < _minimumNumberOfGamesPlayed
                || Time.realtimeSinceStartup < _delayAfterLaunchInSeconds) {
                return;
            }

            long lastShownTicks;
            if (long.TryParse(PlayerPrefs.GetString(PREFS_LAST_SHOWN, string.Empty), out lastShownTicks)
                && (DateTime.UtcNow - new DateTime(lastShownTicks, DateTimeKind.Utc)).TotalSeconds < _postponeCooldownInSeconds) {
                return;
            }

            PlayerPrefs.SetString(PREFS_LAST_SHOWN, DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.Save();

            Debug.Log($"[{nameof(AppRater)}] Rate this game? market://details?id={_bundleId}");
        }
    }
}

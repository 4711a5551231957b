using GameAnalyticsSDK;

namespace BrilaBex {
    /// <summary>
    /// Game events go to GameAnalytics only after Initialize, which CalraVo calls once consent is
    /// given. The toolkit's own game hooks fire either way, so ads and the app rater count games
    /// without consent too.
    /// </summary>
    public class CalraVoAnalytics {
        const string PROGRESSION_GAME = "game";

        bool _initialized;

        public void Initialize () {
            _initialized = true;
        }

        public void Track_InstantGameStarted () {
            InternalEvents.OnGameStarted?.Invoke();

            if (_initialized) {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, PROGRESSION_GAME);
            }
        }

        public void Track_InstantGameFinished (bool completed, int score, bool newBest) {
            InternalEvents.OnGamePlayed?.Invoke(score, newBest);

            if (!_initialized) {
                return;
            }

            GameAnalytics.NewProgressionEvent(completed ? GAProgressionStatus.Complete : GAProgressionStatus.Fail, PROGRESSION_GAME, score);
        }
    }
}

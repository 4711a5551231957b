/*
 * ScoreModule keeps the player's best score in a PlayerPrefInt under "best_score" and reports
 * share and leaderboard options. Init must run before SubmitScore or GetBestScore, since it
 * creates that value. Leaderboard and sharing members do nothing here and are left for overrides.
 */
using System;
using Framework.Utils;
using Sirenix.OdinInspector;
using Beebyte.Obfuscator;

namespace SNLibrary {
  [Skip]
  public class ScoreModule : SocialModule {
    protected PlayerPrefInt _myBestScore;

    public bool canShareScore = default;

    [ShowIfOr("inEditorPlatform", false, PlatformType.Kongregate, PlatformType.Newgrounds)]
    public string leaderboardName = "Leaderboard";

    public override void Init(Action onComplete) {
      _myBestScore = new PlayerPrefInt("best_score", 0);
      onComplete();
    }

    public virtual void SubmitScore(int score) {
      // Only a strictly higher score is stored. With the default of 0, scores of 0 or below are
      // never written.
      if (score > _myBestScore.Value) {
        _myBestScore.ValueSave = score;
      }
    }

    public int GetBestScore() {
      return _myBestScore.Value;
    }

    public bool CanShare() {
      return canShareScore;
    }

    public virtual void ShareScore(int score) {
    }

    public virtual bool HasLeaderboard() {
      return false;
    }

    public virtual void ShowLeaderboard() {
    }

  }
}

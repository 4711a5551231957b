/*
 * Leaderboard module for Google Play: it submits scores to the leaderboard named by leaderboardId
 * and opens that leaderboard's UI, signing in first if needed.
 */
using GooglePlayGames;
using UnityEngine;
using Beebyte.Obfuscator;

namespace SNLibrary
{
	[Skip]
	[SocialModuleImpl(PlatformType.GooglePlay)]
	public class ScoreModuleGooglePlay : ScoreModule
	{
		public string leaderboardId;

		public override bool HasLeaderboard()
		{
			return true;
		}

		public override void SubmitScore(int score)
		{
			Debug.Log($"[ScoreMudle] Submit score. LeaderboardId: {leaderboardId}, score: {score}");
			// The report result is ignored, and the base class still receives the score
			// afterwards.
			PlayGamesPlatform.Instance.ReportScore(score, leaderboardId, result => { });
			base.SubmitScore(score);
		}

		public override void ShowLeaderboard()
		{
			Debug.Log($"[ScoreMudle] Show leaderboard {leaderboardId}");
			// Showing the UI is moved into the SignIn callback so that it runs after
			// authentication finishes.
			if (!manager.Authenticated())
				manager.SignIn(() => { PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId); });
			else
				PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
		}
	}
}

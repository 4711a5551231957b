/*
 * Keeps play, death and kill counts on a persistent, auto-created singleton, and tracks one game's
 * score against a best that OnGameOver raises.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Framework.Audio;
using Framework.Mobile;
using Framework.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameProperties : PersistentAutoSingleton<GameProperties>
{
	public ObscuredInt numPlays;
	public ObscuredInt numDeaths;
	public ObscuredInt numKills;
}


public class ScoreManager {
    public static int numPlays = 0;

    public Framework.Secure.CryptInt score;
    public Framework.Secure.CryptInt bestScore;

    public bool newScoreBest;
	// ========================================
	
	public void ResetForNewGame()
	{
		// Static, so this counts resets across every ScoreManager.
		numPlays++;

		score.Value = 0;
        newScoreBest = false;
	}

	public void IncreaseScore()
	{
		score.Value ++;
	}

    public void OnGameOver()
    {
        // Strictly greater: a score equal to the best, such as 0 against the default 0, leaves
        // newScoreBest false.
        if (score.Value > bestScore.Value)
        {
            newScoreBest = true;
            bestScore.Value = score.Value;
        }
    }
}

/*
 * Checks how a round ends and what follows: the state of towers, joystick and bonuses at game
 * over, the delay before the game-over menu replaces GamePlay, the menu's contents, and its Play
 * and Home buttons. Each test boots a fresh run through GameHost and plays, then reaches game over
 * by waiting for the enemy to win, by a headshot aimed with ThrowAt, or by calling
 * SROptions.GameOver at once. Every test ends by asserting that the host recorded no exceptions.
 */
using System.Linq;
using Framework.States;
using SNLibrary;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The end of a round, the game-over menu and leaving a round, on the start's scene with a seeded Random.
/// </summary>
public class GameOverTests
{
    const string Menu = "Canvas/GameoverMenu/";

    /// <summary>
    /// Host.Find returns null for a missing path, so a wrong path fails here with a null reference
    /// rather than a failed assertion.
    /// </summary>
    static string Text(string path) { return Host.Find(path).GetComponent<TextMeshProUGUI>().text; }

    [Fact]
    public void WhenTheEnemyKillsThePlayerTheRoundStopsAndTheMenuComesASecondLater()
    {
        GameHost.Boot();
        GameHost.Play();
        var game = GameManager.main;
        // Single also checks that a round starts with exactly one enemy tower.
        var enemy = UnityEngine.Object.FindObjectsOfType<Tower>().Single(t => !t.isPlayer);

        // No input is given, so the round can only end by the enemy's spears killing the player
        // within the 60 seconds.
        GameHost.WaitUntil(() => game.GameOver, 60);
        Assert.False(game.player.thrower.Alive);
        Assert.True(enemy.thrower.gameOver);
        Assert.False(game.controlJoystick.enabled);
        Assert.False(game.GetComponent<BonusManager>().enabled);
        // The player scored nothing, so no new best can be marked.
        Assert.False(game.ScoresManager.newScoreBest);
        // The two waits bracket the menu's delay: at 0.9 s after game over GamePlay is still
        // active, and by 1.1 s the menu has taken over.
        Host.Wait(0.9f);
        Assert.IsType<GamePlay>(GameStateManager.Get.ActiveState);
        Host.Wait(0.2f);
        Assert.IsType<GameoverMenu>(GameStateManager.Get.ActiveState);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheMenuShowsTheScoresMarksANewBestKeptAfterARestartAndShowsAnAd()
    {
        GameHost.Boot();
        GameHost.Play();
        var enemy = UnityEngine.Object.FindObjectsOfType<Tower>().Single(t => !t.isPlayer);
        // A headshot kills with one spear, so the score is 1. It stays 1 until the round ends.
        GameHost.ThrowAt(enemy.thrower.head.position, 150 * Mathf.Deg2Rad);
        GameHost.WaitUntil(() => GameManager.main.GameOver, 60);
        Host.Wait(1.1f);

        // Fresh PlayerPrefs start the best at nothing, so the single point becomes the best and
        // the best mark shows.
        Assert.Equal("BEST: 1", Text(Menu + "BestScore"));
        Assert.Equal("SCORE: 1", Text(Menu + "Score"));
        Assert.True(Host.Find(Menu + "BestMark").activeSelf);
        Assert.Contains("[GameAnalytics] Event progression Complete:game score 1", Host.Output);
        // Sharing is off on this platform, so the share button shows its other icon.
        Assert.True(Host.Find(Menu + "Share/SecondIcon").activeSelf);
        Assert.False(Host.Find(Menu + "DownloadAndroid").activeSelf);
        Assert.Contains("[MoPub] Interstitial shown: android-interstitial-unit", Host.Output);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip.name == "paper" && s.isPlaying);

        // Keeping PlayerPrefs across the reboot proves that the best score of 1 was written, not
        // just held in memory.
        GameHost.Boot(newData: false);
        Assert.Equal(1, SN.Module<ScoreModule>().GetBestScore());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PlayAgainStartsANewRoundAndClearsTheOldField()
    {
        GameHost.Boot();
        GameHost.Play();
        var oldPlayer = GameManager.main.player;
        // This is the drag that RoundTests reads as a 150 degree aim at 0.577 power, so a spear is
        // in flight when the round is ended.
        GameHost.Throw(960, 540, 75, -43);
        Host.Wait(0.5f);
        // Ends the round at once, without waiting for a tower to fall.
        new SROptions().GameOver();
        Host.Wait(1.1f);
        Assert.IsType<GameoverMenu>(GameStateManager.Get.ActiveState);
        // The spears are taken before Play again, and three are expected. After the new round
        // starts, each must compare equal to null, which is how Unity reports a destroyed object.
        var oldSpears = UnityEngine.Object.FindObjectsOfType<Bow>();

        TestHost.Run("click " + Menu + "Play");
        Host.Wait(4);
        Assert.IsType<GamePlay>(GameStateManager.Get.ActiveState);
        // Unity objects compare equal to null once destroyed, so this shows that the old player
        // tower was removed, not just replaced.
        Assert.True(oldPlayer == null);
        // The new round has exactly one player tower and one enemy tower.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Tower>().Length);
        Assert.Equal(3, oldSpears.Length);
        Assert.All(oldSpears, spear => Assert.True(spear == null));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void HomeGoesBackToTheMainMenu()
    {
        GameHost.Boot();
        GameHost.Play();
        new SROptions().GameOver();
        Host.Wait(1.1f);

        TestHost.Run("click " + Menu + "Home");
        Host.Wait(0.1f);
        Assert.IsType<MainMenu>(GameStateManager.Get.ActiveState);
        Assert.True(Host.Find("Canvas/MainMenu").activeInHierarchy);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EscapeLeavesARoundUnfinishedEvenAfterAnEarlierGameOver()
    {
        GameHost.Boot();
        GameHost.Play();
        // The first round ends with the enemy's win. The menu's Play then starts a second round,
        // and Escape is pressed in that one.
        GameHost.WaitUntil(() => GameManager.main.GameOver, 60);
        Host.Wait(1.1f);
        TestHost.Run("click " + Menu + "Play");
        Host.Wait(1.5f);

        TestHost.Run("key Escape");
        Host.Wait(0.1f);
        // The log records the second round as a Fail with score 0, so the first round's game over
        // did not mark the new round as finished.
        Assert.Contains("[GameAnalytics] Event progression Fail:game score 0", Host.Output);
        Assert.IsType<MainMenu>(GameStateManager.Get.ActiveState);
        // Leaving clears every tower and spear from the field.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Tower>());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Bow>());
        Assert.Empty(Host.Exceptions);
    }
}

/*
 * Clicks the main menu's buttons on the start scene. Sound and music mute their audio groups and
 * show a mark, and their state survives a reboot that keeps PlayerPrefs. Swap controls flips which
 * side each tower stands on. The leaderboard button appears only when the social platform is
 * forced to GooglePlay. The links write URL-open lines to the output. Escape from a round shows
 * the menu's buttons fading and fanning back into place.
 */
using System.Linq;
using Framework.Audio;
using Framework.Mobile;
using Framework.States;
using SNLibrary;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu's buttons, clicked on the start's scene.
/// </summary>
public class MainMenuTests
{
    const string Menu = "Canvas/MainMenu/";

    /// <summary>
    /// This uses activeInHierarchy, so an object under an inactive parent counts as hidden.
    /// </summary>
    static bool Active(string path) { return Host.Find(path).activeInHierarchy; }

    [Fact]
    public void PlayPushesGamePlay()
    {
        GameHost.Boot();
        TestHost.Run("click " + Menu + "Play");
        Host.Wait(0.1f);

        Assert.IsType<GamePlay>(GameStateManager.Get.ActiveState);
        Assert.False(Active("Canvas/MainMenu"));
        Assert.True(Active("Canvas/Hud"));
        // The player tower exists as soon as GamePlay is pushed.
        Assert.NotNull(GameManager.main.player);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SoundAndMusicToggleTheirMarkAndGroupAndAreKeptAfterARestart()
    {
        GameHost.Boot();
        // Muting sound also turns vibration off. Unmuting sound turns it back on.
        TestHost.Run("click " + Menu + "Sound");
        Assert.True(Active(Menu + "Sound/Mark"));
        Assert.True(AudioPlayer.Get.GetGroup("sound").Muted);
        Assert.False(VibrationManager.Get.Enabled);
        TestHost.Run("click " + Menu + "Music");
        Assert.True(AudioPlayer.Get.GetGroup("music").Muted);

        // The reboot keeps PlayerPrefs, so both marks and both mutes must come back from storage.
        GameHost.Boot(newData: false);
        Assert.True(Active(Menu + "Sound/Mark"));
        Assert.True(Active(Menu + "Music/Mark"));
        Assert.True(AudioPlayer.Get.GetGroup("sound").Muted);
        Assert.True(AudioPlayer.Get.GetGroup("music").Muted);

        TestHost.Run("click " + Menu + "Sound");
        Assert.False(Active(Menu + "Sound/Mark"));
        Assert.False(AudioPlayer.Get.GetGroup("sound").Muted);
        Assert.True(VibrationManager.Get.Enabled);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SwapControlsSwitchesTheIconAndPutsThePlayerOnTheOtherSide()
    {
        GameHost.Boot();
        // A fresh run starts right-handed with SecondIcon showing. One click sets rightHand to
        // false and shows Icon instead.
        Assert.True(Active(Menu + "SwapControls/SecondIcon"));
        TestHost.Run("click " + Menu + "SwapControls");
        Assert.True(Active(Menu + "SwapControls/Icon"));
        Assert.False(Active(Menu + "SwapControls/SecondIcon"));
        Assert.False(GameSettings.rightHand.Value);

        GameHost.Play();
        // When left-handed, the player stands left of centre and the enemy right of it, the
        // reverse of the default shown in RoundTests.
        Assert.True(GameManager.main.player.transform.position.x < 0);
        Assert.True(UnityEngine.Object.FindObjectsOfType<Tower>().Single(t => !t.isPlayer).transform.position.x > 0);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheDefaultPlatformHidesTheLeaderboardAndTheAndroidLink()
    {
        GameHost.Boot();
        Assert.False(Active(Menu + "Leaderboard"));
        Assert.False(Active(Menu + "DownloadAndroid"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnGooglePlayTheLeaderboardButtonShowsTheLeaderboard()
    {
        // configure runs inside the boot callback, after GameStart.Register, so the forced
        // platform is in place before the menu decides which buttons to show.
        GameHost.Boot(configure: () =>
        {
            var settings = Resources.Load<SocialSettings>("SocialSettings").globalSettings;
            settings.forceChangeDefaultPlatform = true;
            settings.forceDefaultPlatform = PlatformType.GooglePlay;
        });
        Assert.True(Active(Menu + "Leaderboard"));

        TestHost.Run("click " + Menu + "Leaderboard");
        Assert.Contains("[PlayGames] ShowLeaderboardUI best_scores", Host.Output);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoreGamesAndLikeOpenTheirAddresses()
    {
        GameHost.Boot();
        TestHost.Run("click " + Menu + "Moregames");
        Assert.Contains(Host.Output, line => line.StartsWith("[Application] OpenURL https://www.sponsor.example") && line.Contains("moregames"));
        TestHost.Run("click " + Menu + "Like");
        // Last() requires the Like click's URL to be the most recent output line.
        Assert.Equal("[Application] OpenURL " + MobileSettings.PLAY_MARKET_URL, Host.Output.Last());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BackToTheMenuItsButtonsFadeAndFanIn()
    {
        GameHost.Boot();
        GameHost.Play();

        TestHost.Run("key Escape");
        // At 0.45 s the return animation is midway: Sound is still translucent and within 300
        // units of Play. By 1.95 s it is opaque and back at its anchored spot (-450, -300).
        Host.Wait(0.45f);
        var sound = Host.Find(Menu + "Sound");
        var play = Host.Find(Menu + "Play");
        Assert.True(sound.GetComponent<CanvasGroup>().alpha < 1);
        Assert.True(Vector3.Distance(sound.transform.position, play.transform.position) < 300);
        Host.Wait(1.5f);
        Assert.Equal(1, sound.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(new Vector2(-450, -300), sound.GetComponent<RectTransform>().anchoredPosition);
        Assert.Empty(Host.Exceptions);
    }
}

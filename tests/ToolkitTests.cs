/*
 * Tests the toolkit by booting the game start through GameHost, driving it with Host commands,
 * clicks, key presses, network switches and timed waits, then checking the log lines in
 * Host.Output and the errors in Host.Exceptions. Each test boots again for every case, and the
 * configure callback changes the CalraVoSettings asset before the toolkit reads it. Passing
 * newData: false keeps the stored data from the previous boot, which is how consent and premium
 * are shown to carry over between runs. The tests share Host state, so they rely on the
 * assembly-wide setting that turns off parallel runs.
 */
extern alias Toolkit;
using System;
using System.Linq;
using GameAnalyticsSDK;
using Toolkit::BrilaBex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The BrilaBex toolkit's services, run through the game's start.
public class ToolkitTests : IDisposable
{
    /// <summary>
    /// xUnit disposes the class after each test, so a test that sets DebugBuild and fails before
    /// resetting it still leaves later tests on a normal build.
    /// </summary>
    public void Dispose() { Host.DebugBuild = false; }

    // A fresh run of the program: the toolkit's process-wide hooks and services are forgotten before the game boots.
    internal static void Boot(bool answerConsent = true, bool newData = true, Action<CalraVoSettings> configure = null)
    {
        // With configure null, the null-conditional call skips the argument as well, so the
        // settings asset is not even loaded here.
        GameHost.Boot(answerConsent, newData, () => configure?.Invoke(Resources.Load<CalraVoSettings>("CalraVoSettings")));
    }

    /// <summary>
    /// Count needs the whole line to match, while Index takes the first line with the prefix and
    /// gives -1 when none matches; the order checks compare first occurrences.
    /// </summary>
    static int Count(string line) { return Host.Output.Count(l => l == line); }
    static int Index(string prefix) { return Host.Output.FindIndex(l => l.StartsWith(prefix)); }

    [Fact]
    public void StartUp_KeepsOneInstanceAndReportsCompleteOnlyAfterConsent()
    {
        // Leaving consent unanswered keeps the popup open, so completion can be checked both
        // before and after the player answers it.
        Boot(answerConsent: false);
        int completed = 0;
        CalraVo.OnInitializationComplete += () => completed++;
        var first = Host.Find("CalraVo");

        Assert.NotNull(CalraVo.Ads);
        Assert.NotNull(CalraVo.AppRater);
        Assert.Same(CalraVo.Settings, Resources.Load<CalraVoSettings>("CalraVoSettings"));
        // MoPub starts before the consent check is logged, so the ad SDK does not wait for the
        // popup.
        Assert.True(Index("[MoPub] SDK initialized with ad unit android-banner-unit") < Index("[CalraVoGDPR] GDPR is applicable"));
        Assert.Equal(0, completed);
        TestHost.Run("click " + GameHost.Popup + "AgePanel/AgeToggle", "click " + GameHost.Popup + "ConsentToggle", "click " + GameHost.Popup + "PlayButton");
        Host.Wait(0.5f);
        Assert.Equal(1, completed);

        // The scene loaded again brings a second CalraVo: it is destroyed, the first is kept.
        SceneManager.LoadScene(GameStart.ScenePath);
        Host.Wait(1);
        Assert.Contains(Host.Output, l => l.StartsWith("[Error] [CalraVo] CalraVo is already initialized!"));
        // A destroyed Unity object converts to false, so this shows the first instance survived
        // the second scene load.
        Assert.True(first);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CalraVo>());
        // The duplicate is rejected before it starts MoPub again, so MoPub still has only one init
        // line.
        Assert.Equal(1, Count("[MoPub] SDK initialized with ad unit android-banner-unit"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StartUp_ChoosesTheMoPubUnitAndFailsWithoutSettingsOrUnits()
    {
        // The first unit given is the empty banner, so the interstitial unit is chosen next.
        Boot(configure: s => s.androidAdUnits.bannerAdUnit = "");
        Assert.Contains("[MoPub] SDK initialized with ad unit android-interstitial-unit", Host.Output);

        // Both empty and null count as missing, so the choice falls through to the rewarded unit.
        Boot(configure: s => s.androidAdUnits = new AdvertUnits("", null, "android-rewarded-unit"));
        Assert.Contains("[MoPub] SDK initialized with ad unit android-rewarded-unit", Host.Output);

        // Debug units need the setting and a debug build.
        Boot(configure: s => s.debugAds = true);
        Assert.Contains("[MoPub] SDK initialized with ad unit android-banner-unit", Host.Output);
        Host.DebugBuild = true;
        Boot(configure: s => s.debugAds = true);
        Assert.Contains("[MoPub] SDK initialized with ad unit YOUR_DEBUG_BANNER_AD_UNIT_ID", Host.Output);
        Assert.Contains("[MoPub] Banner loaded: YOUR_DEBUG_BANNER_AD_UNIT_ID", Host.Output);
        // Reset here so that the boots that follow use the normal units.
        Host.DebugBuild = false;

        Boot(answerConsent: false, configure: s => s.androidAdUnits = new AdvertUnits("", "", ""));
        Assert.Equal("Please provide at least 1 ad unit id", Assert.Single(Host.Exceptions).Message);
        Assert.DoesNotContain(Host.Output, l => l.StartsWith("[MoPub]"));

        // The callback destroys the asset before the toolkit looks for it, and only the first
        // exception is checked, though more may be logged; Ads is still created.
        Boot(answerConsent: false, configure: s => UnityEngine.Object.DestroyImmediate(s));
        Assert.StartsWith("Can't find CalraVo settings file.", Host.Exceptions[0].Message);
        Assert.NotNull(CalraVo.Ads);
    }

    [Fact]
    public void Consent_PopupNeedsBothTogglesAndStartsTheServices()
    {
        Boot(answerConsent: false);
        var play = Host.Find(GameHost.Popup + "PlayButton").GetComponent<UnityEngine.UI.Button>();
        // Before consent, none of the three services has started.
        Assert.DoesNotContain(Host.Output, l => l.StartsWith("[Tenjin]") || l.StartsWith("[GameAnalytics]") || l.StartsWith("[MoPub] Banner"));
        TestHost.Run("click " + GameHost.Popup + "ConsentToggle");
        // Consent alone leaves Play disabled; the age toggle is needed as well.
        Assert.False(play.interactable);
        TestHost.Run("click " + GameHost.Popup + "AgePanel/AgeToggle");
        Assert.True(play.interactable);
        TestHost.Run("click " + GameHost.Popup + "PlayButton");
        Host.Wait(0.5f);
        Assert.Null(Host.Find(GameHost.Popup + "PlayButton"));
        Assert.True(Index("[MoPub] Consent granted") < Index("[GameAnalytics] Initialized"));
        Assert.True(Index("[Tenjin] Connect") < Index("[Tenjin] OptIn"));
        Assert.Contains("[MoPub] Banner loaded: android-banner-unit", Host.Output);

        // The settings form: no age question, Close needs only consent, and the closing call is made.
        bool closed = false;
        // The settings form reuses the same popup paths, and one frame lets it build.
        CalraVo.GDPR.ShowSettingsDialog(() => closed = true);
        Host.Frame();
        Assert.False(Host.Find(GameHost.Popup + "AgePanel").activeSelf);
        Assert.Equal("Close", Host.Find(GameHost.Popup + "PlayButton/Text").GetComponent<UnityEngine.UI.Text>().text);
        TestHost.Run("click " + GameHost.Popup + "ConsentToggle", "click " + GameHost.Popup + "PlayButton");
        Assert.True(closed);
        // Closing the form passes consent to MoPub a second time.
        Assert.Equal(2, Count("[MoPub] Consent granted"));

        // Consent kept: the next run asks nothing and starts everything at once.
        Boot(answerConsent: false, newData: false);
        Assert.Contains("[CalraVoGDPR] Consent is already given", Host.Output);
        Assert.Null(Host.Find(GameHost.Popup + "PlayButton"));
        Assert.Contains("[GameAnalytics] Initialized", Host.Output);
        Assert.Contains("[Tenjin] OptIn", Host.Output);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Ads_BannerFollowsTheMenuAndInterstitialsKeepTheirConditions()
    {
        Boot();
        Assert.Contains("[MoPub] Banner shown: android-banner-unit", Host.Output);
        GameHost.Play();
        Assert.Contains("[MoPub] Banner hidden: android-banner-unit", Host.Output);
        // Escape leaves the game for the menu, and the wait lets the banner come back.
        TestHost.Run("key Escape");
        Host.Wait(1);
        Assert.Equal(2, Count("[MoPub] Banner shown: android-banner-unit"));

        // Timeline that follows: refused at once, allowed 2.5 s later, refused 5 s after that
        // show, allowed after two finished games, refused right after, then allowed again 10.5 s
        // on.
        CalraVo.Ads.SetInterstitialAdsDisplayConditions(6, 10, 2);
        Assert.False(CalraVo.Ads.ShowInterstitial());
        Host.Wait(2.5f);
        Assert.True(CalraVo.Ads.ShowInterstitial());
        // A second load follows the first show, as the next interstitial is prepared.
        Assert.Equal(2, Count("[MoPub] Interstitial loaded: android-interstitial-unit"));
        Host.Wait(5);
        Assert.False(CalraVo.Ads.ShowInterstitial());
        // Two games since the last one lift the delay between.
        CalraVo.Analytics.Track_InstantGameFinished(true, 1, false);
        CalraVo.Analytics.Track_InstantGameFinished(true, 1, false);
        Assert.True(CalraVo.Ads.ShowInterstitial());
        Assert.False(CalraVo.Ads.ShowInterstitial());
        Host.Wait(10.5f);
        Assert.True(CalraVo.Ads.ShowInterstitial());
        Assert.Equal(3, Count("[MoPub] Interstitial shown: android-interstitial-unit"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Analytics_GameEventsReachGameAnalyticsWithTheAndroidKeys()
    {
        Boot();
        GameHost.Play();
        TestHost.Run("key Escape");
        Host.Wait(1);
        Assert.Contains("[GameAnalytics] Android: game key android-game-key, build 1.0", Host.Output);
        // Escape ends the run as a failure with score 0, logged after the start event.
        Assert.True(Index("[GameAnalytics] Event progression Start:game") < Index("[GameAnalytics] Event progression Fail:game score 0"));
        Assert.Empty(Host.Exceptions);

        // Empty keys take Android out of settings that already had it.
        Boot(configure: s => { s.gameAnalyticsAndroidGameKey = ""; GameAnalytics.SettingsGA.AddPlatform(RuntimePlatform.Android); });
        Assert.Contains("[GameAnalytics] Initialized", Host.Output);
        Assert.Empty(GameAnalytics.SettingsGA.Platforms);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Premium_IsKeptRefusedTwiceAndStopsAds()
    {
        Boot();
        // The cross-promo banner is created under the Canvas before premium is enabled, so its
        // removal can be checked.
        var banner = UnityEngine.Object.Instantiate(CrossPromoTests.BannerPrefab(), Host.Find("Canvas").transform);
        Host.Wait(1);
        Assert.True(banner);
        CalraVo.Premium.EnablePremium();
        Host.Frame();
        Assert.True(CalraVo.Premium.IsPremium);
        // The last MoPub line is the banner hide, so nothing was shown after premium.
        Assert.Equal("[MoPub] Banner hidden: android-banner-unit", Host.Output.Last(l => l.StartsWith("[MoPub]")));
        // Premium destroys the cross-promo banner as well.
        Assert.False(banner);
        Assert.False(CalraVo.Ads.ShowInterstitial());
        Assert.False(CalraVo.CrossPromo.ShowPopup());
        CalraVo.Premium.EnablePremium();
        Assert.Contains("[Error] [CalraVoPremium] User is already premium, you should not be calling this method more than once, when the user bought your NO ADS in-app product", Host.Output);
        // The repeated call only logs the error and does not enable premium again.
        Assert.Equal(1, Count("[CalraVoPremium] User is now PREMIUM"));

        Boot(newData: false);
        Assert.True(CalraVo.Premium.IsPremium);
        // Premium is read back from the kept data, and the advert service refuses all ads from the
        // start.
        Assert.Contains("[CalraVoAdvert] Premium user: no ads", Host.Output);
        Assert.DoesNotContain(Host.Output, l => l.StartsWith("[MoPub] Banner") || l.StartsWith("[MoPub] Interstitial"));
        // 40 seconds passes any interstitial delay and still gives no ad.
        Host.Wait(40);
        Assert.False(CalraVo.Ads.ShowInterstitial());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AppRater_AsksAfterAGameOnlyPastDelayCooldownAndMinimumGames()
    {
        const string prompt = "[AppRater] Rate this game? market://details?id=com.example.game";
        // The rater needs 20 s since launch and 2 games, and the first-interstitial setting is far
        // beyond this test's waits.
        Boot(configure: s => { s.appRaterDelayAfterLaunchInSeconds = 20; s.appRaterMinimumNumberOfGamesPlayed = 2; s.delayInSecondsBeforeFirstInterstitialAd = 1000; });
        // GameOver ends the round, and 2 s lets the game-over menu appear.
        Action game = () => { new SROptions().GameOver(); Host.Wait(2); };
        GameHost.Play();
        game();
        Assert.True(Host.Find("Canvas/GameoverMenu").activeInHierarchy);
        TestHost.Run("click Canvas/GameoverMenu/Play");
        Host.Wait(1.5f);
        game();
        // Two games have been played, but launch was under 20 s ago, so the rater has not asked.
        Assert.True(Time.realtimeSinceStartup < 20);
        Assert.Equal(0, Count(prompt));

        // After this wait, the 20 s delay has passed, and the third game triggers the one prompt.
        Host.Wait(15);
        TestHost.Run("click Canvas/GameoverMenu/Play");
        Host.Wait(1.5f);
        game();
        Assert.Equal(1, Count(prompt));
        TestHost.Run("click Canvas/GameoverMenu/Play");
        Host.Wait(1.5f);
        game();
        // A fourth game soon after does not prompt again.
        Assert.Equal(1, Count(prompt));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Internet_ReconnectRunsTheQueuedCallsAndPauseReconnectsTenjin()
    {
        Boot();
        int connects = 0;
        CalraVo.OnInternetConnect += () => connects++;
        TestHost.Run("net off");
        Host.Wait(1.5f);
        var banner = UnityEngine.Object.Instantiate(CrossPromoTests.BannerPrefab(), Host.Find("Canvas").transform);
        // The banner is created while offline, so it logs its wait and stays unloaded.
        Host.Wait(2);
        Assert.Contains("[CalraVoCrossPromoBanner] No internet connection. Waiting...", Host.Output);
        Assert.False(banner.GetComponent<CalraVoCrossPromoBanner>().Loaded);
        Assert.Equal(0, connects);

        TestHost.Run("net on");
        Host.Wait(1.5f);
        // Going back online raises the connect event once and runs the banner's queued load.
        Assert.Equal(1, connects);
        Assert.True(banner.GetComponent<CalraVoCrossPromoBanner>().Loaded);

        int tenjin = Count("[Tenjin] Connect");
        Host.Pause(true);
        // Pausing alone does not reconnect Tenjin; only resuming adds one connect.
        Assert.Equal(tenjin, Count("[Tenjin] Connect"));
        Host.Pause(false);
        Assert.Equal(tenjin + 1, Count("[Tenjin] Connect"));
        Assert.Empty(Host.Exceptions);
    }
}

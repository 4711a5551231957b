/*
 * Tests SN's platform choice and module lookup without the game scene. Boot forces a platform and
 * registers a SocialSettings asset that maps each module type to per-platform implementations.
 * SN.Initialize then picks a manager and modules for that platform and falls back to the Default
 * entries. Each test starts and ends with SN's manager cleared, so runs do not share a platform.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SNLibrary;
using UnityEngine;
using Xunit;

public class SocialTests : IDisposable
{
    // SN keeps its platform for the process: each test starts and ends without one.
    public SocialTests() { Forget(); }
    public void Dispose() { Forget(); }

    static void Forget()
    {
        // Clears SN's private static _manager by reflection so the next Initialize builds a new
        // one.
        typeof(SN).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Builds one module definition whose map lists an implementation per platform. A repeated
    /// platform keeps the last implementation given.
    /// </summary>
    static SocialModuleDefinition Module(Type type, params (PlatformType platform, SocialModule module)[] impls)
    {
        var def = new SocialModuleDefinition(type) { networkModuleMap = new Dictionary<PlatformType, SocialModule>() };
        foreach (var (platform, module) in impls) def.networkModuleMap[platform] = module;
        return def;
    }

    static void Boot(PlatformType platform, Action build = null)
    {
        // The build action sets up the scene objects. The second callback registers the settings
        // under "SocialSettings", the same name the game loads them by.
        FwTest.Boot(build ?? (() => { }), () =>
        {
            var settings = ScriptableObject.CreateInstance<SocialSettings>();
            settings.globalSettings = new SocialSettings.GlobalSettings { forceChangeDefaultPlatform = true, forceDefaultPlatform = platform };
            settings.activeModulesDefinition = new List<SocialModuleDefinition>
            {
                Module(typeof(InitializationDataModule), (PlatformType.Default, new InitializationDataModule { showSponsorLogo = true, sponsorUrl = "file:///sponsor" })),
                Module(typeof(ScoreModule), (PlatformType.Default, new ScoreModule()), (PlatformType.GooglePlay, new ScoreModuleGooglePlay { leaderboardId = "board" })),
                Module(typeof(AdsModule), (PlatformType.Default, new AdsModuleDefault { skipFirstNCalls = 1, showInterstitialEveryNCall = 2 }), (PlatformType.GooglePlay, new AdsModuleMobile()), (PlatformType.Vk, new AdsModuleVkFb())),
            };
            Host.RegisterAsset("SocialSettings", settings);
        });
    }

    [Fact]
    public void TheDefaultPlatformInitializesItsModulesInTurn()
    {
        Boot(PlatformType.Default);
        int completed = 0;
        // The completion callback has already run once when Initialize returns.
        SN.Initialize(() => completed++);
        Assert.Equal(1, completed);
        Assert.Equal(PlatformType.Default, SN.PlatformType);
        Assert.IsType<DefaultSocialPlatform>(SN.Manager);
        Assert.True(SN.Manager.Authenticated());
        Assert.True(SN.Manager.ShowSponsorLogo());
        Assert.Equal("file:///sponsor", SN.Manager.GetSponsorUrl());
        SN.Manager.Moregames();
        // Moregames adds utm_source and utm_medium=moregames to the sponsor URL.
        Assert.Contains("[Application] OpenURL file:///sponsor?utm_source=localhost&utm_medium=moregames", Host.Output);

        var score = SN.Module<ScoreModule>();
        Assert.Same(SN.Manager, score.manager);
        score.SubmitScore(5);
        score.SubmitScore(3);
        // Submitting 3 after 5 keeps 5 as the best, and the best is also stored in PlayerPrefs
        // under "best_score".
        Assert.Equal(5, score.GetBestScore());
        Assert.Equal(5, PlayerPrefs.GetInt("best_score"));

        var ads = SN.Module<AdsModule>();
        Assert.IsType<AdsModuleDefault>(ads);
        int returned = 0;
        var shown = new List<bool>();
        for (int i = 0; i < 6; i++) shown.Add(ads.ShowInterstitial(() => returned++));
        // With skipFirstNCalls = 1 and showInterstitialEveryNCall = 2, the interstitial shows on
        // calls 2, 4 and 6 only. The callback also runs three times.
        Assert.Equal(new[] { false, true, false, true, false, true }, shown);
        Assert.Equal(3, returned);

        // Calling Initialize a second time still runs its callback.
        SN.Initialize(() => completed++);
        Assert.Equal(2, completed);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void GooglePlayTakesItsOwnModulesAndFallsBackToTheDefaultOnes()
    {
        Boot(PlatformType.GooglePlay);
        int completed = 0;
        SN.Initialize(() => completed++);
        Assert.Equal(1, completed);
        Assert.IsType<GooglePlaySocialManager>(SN.Manager);
        Assert.Equal(PlatformType.GooglePlay, SN.PlatformType);
        Assert.True(SN.Manager.Authenticated());
        Assert.Null(SN.Module<AdsModule>());
        // GooglePlay has no initialization module of its own, so the sponsor logo setting comes
        // from the Default one.
        Assert.True(SN.Manager.ShowSponsorLogo());

        var score = SN.Module<ScoreModule>();
        Assert.IsType<ScoreModuleGooglePlay>(score);
        score.SubmitScore(7);
        // Scores go to the leaderboard id set on the GooglePlay score module.
        Assert.Contains("[PlayGames] ReportScore 7 to leaderboard board", Host.Output);
        Assert.Equal(7, score.GetBestScore());
        score.ShowLeaderboard();
        Assert.Contains("[PlayGames] ShowLeaderboardUI board", Host.Output);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AForcedPlatformWithoutItsOwnManagerKeepsItsModules()
    {
        Boot(PlatformType.Vk);
        int completed = 0;
        SN.Initialize(() => completed++);
        Assert.Equal(1, completed);
        // Vk has no manager of its own and gets the default one, yet SN keeps Vk as the platform.
        // It uses Vk's ads module and falls back to the Default score module.
        Assert.IsType<DefaultSocialPlatform>(SN.Manager);
        Assert.Equal(PlatformType.Vk, SN.PlatformType);
        Assert.IsType<AdsModuleVkFb>(SN.Module<AdsModule>());
        Assert.IsType<ScoreModule>(SN.Module<ScoreModule>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ObjectsAreChangedOnlyForTheListedPlatformOnceSNIsReady()
    {
        Boot(PlatformType.Default, () =>
        {
            var a = new GameObject("A");
            var b = new GameObject("B");
            b.SetActive(false);
            var onDefault = new GameObject("OnDefault").AddComponent<DoActionIfSocialPlatform>();
            onDefault.platforms.Add(PlatformType.Default);
            // On Default, B is enabled and A disabled. The component on OnPlay lists only
            // GooglePlay.
            onDefault.actions.Add(new DoActionIfSocialPlatform.DoAction { type = DoActionIfSocialPlatform.DoActionType.EnableDisable, object1 = b, object2 = a });
            var onPlay = new GameObject("OnPlay").AddComponent<DoActionIfSocialPlatform>();
            onPlay.platforms.Add(PlatformType.GooglePlay);
            onPlay.actions.Add(new DoActionIfSocialPlatform.DoAction { type = DoActionIfSocialPlatform.DoActionType.Destroy });
        });
        Host.Frame();
        // Before SN is initialized, the component stays in place and has done nothing.
        Assert.NotNull(Host.Find("OnDefault").GetComponent<DoActionIfSocialPlatform>());

        SN.Initialize(() => { });
        Host.Frame();
        Assert.False(Host.Find("A").activeSelf);
        Assert.True(Host.Find("B").activeSelf);
        Assert.NotNull(Host.Find("OnPlay"));
        // After initialization both components are removed. The GooglePlay-only one does not
        // destroy its object when the platform is Default.
        Assert.Null(Host.Find("OnPlay").GetComponent<DoActionIfSocialPlatform>());
        Assert.Null(Host.Find("OnDefault").GetComponent<DoActionIfSocialPlatform>());
        Assert.Empty(Host.Exceptions);
    }
}

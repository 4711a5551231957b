/*
 * Drives the toolkit's cross-promotion through the test host. Each test writes an ad list to a
 * fresh data folder and boots with its URL, sometimes with the network off. It then advances time,
 * clicks by object path, and checks object state, host output and that no exception was logged.
 * BannerPrefab builds the banner hierarchy by hand and sets its private fields by reflection.
 * PlaceBanner clones that prefab under the scene's Canvas, so a banner's loading and its click
 * both run on the clone.
 */
extern alias Toolkit;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Toolkit::BrilaBex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

// Cross-promotion: the ad list, the banner and the popup, with the server's stand-in read through file:// URLs.
public class CrossPromoTests
{
    /// <summary>
    /// Gives an absolute file URI for a file in the CrossPromoServer folder beside the test
    /// binaries. WWW then reads that file from disk.
    /// </summary>
    static string Media(string file) { return new Uri(Path.Combine(AppContext.BaseDirectory, "CrossPromoServer", file)).AbsoluteUri; }

    // Writes an ad list of (name, video, gif, landscape, portrait) entries to a new file and returns its URL.
    static string AdList(params (string name, string video, string gif, string landscape, string portrait)[] ads)
    {
        // A new data folder per call, so one test's list never overwrites another's.
        var file = Path.Combine(TestHost.NewDataFolder(), "ads.json");
        var entries = ads.Select(a => $"{{\"name\":\"{a.name}\",\"url\":\"https://store/{a.name}\",\"video\":\"{a.video}\",\"gif\":\"{a.gif}\",\"landscape\":\"{a.landscape}\",\"portrait\":\"{a.portrait}\"}}");
        File.WriteAllText(file, "{\"ads\":[" + string.Join(",", entries) + "]}");
        // Relative media names in the list resolve against this URL, as the popup test checks with
        // portrait.png.
        return new Uri(file).AbsoluteUri;
    }

    // Boots the game with the given ad list, after emptying the banner's cache (a folder kept for the whole process).
    static void Boot(string listUrl, float refreshRate = 30, bool offline = false)
    {
        // The cache folder is found by reflection on the toolkit's CacheManager type. It is
        // emptied so that media cached by an earlier test cannot turn a first download into a
        // cache load.
        var cache = (string)typeof(CalraVo).Assembly.GetType("BrilaBex.CacheManager").GetField("Path").GetValue(null);
        if (Directory.Exists(cache)) Directory.Delete(cache, true);
        ToolkitTests.Boot(configure: s =>
        {
            s.crossPromoListUrl = listUrl;
            s.crossPromoBannerRefreshRate = refreshRate;
            // Turned off inside configure, so the list request made during boot fails.
            if (offline) TestHost.Run("net off");
        });
    }

    static void Set(object target, string field, object value)
    {
        // Only non-public instance fields declared on the object's own runtime type are found. A
        // wrong name gives a null FieldInfo, so SetValue throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale, instead of keeping
        // its world ones.
        go.transform.SetParent(parent, false);
        return go;
    }

    // The banner as a game's prefab holds it: video and gif holders, name label, play icon, CanvasGroup and Button.
    internal static GameObject BannerPrefab()
    {
        using (Host.PrefabScope())
        {
            var root = new GameObject("Banner");
            root.AddComponent<CanvasGroup>();
            var video = Child("Video", root.transform);
            video.AddComponent<RawImage>().rectTransform.sizeDelta = new Vector2(300, 170);
            var gif = Child("Gif", root.transform).AddComponent<UniGifImage>();
            gif.rawImage = gif.gameObject.AddComponent<RawImage>();
            var banner = root.AddComponent<CalraVoCrossPromoBanner>();
            Set(banner, "_videoPlayer", video.AddComponent<CalraVoVideoPlayerUI>());
            Set(banner, "_gifHolder", gif);
            Set(banner, "_name", Child("Name", root.transform).AddComponent<TextMeshProUGUI>());
            Set(banner, "_playButtonIcon", Child("PlayIcon", root.transform).AddComponent<Image>().rectTransform);
            // Added as a persistent listener, so that the click on the clone made by PlaceBanner
            // still reaches a banner's OnClick.
            root.AddComponent<Button>().onClick.AddPersistentListener(banner.OnClick);
            return root;
        }
    }

    static CalraVoCrossPromoBanner PlaceBanner()
    {
        // Instantiate names the clone Banner(Clone), which is the path the click command uses
        // later.
        return UnityEngine.Object.Instantiate(BannerPrefab(), Host.Find("Canvas").transform).GetComponent<CalraVoCrossPromoBanner>();
    }

    [Fact]
    public void List_LoadsOnceOnlineAndHandsOutAdsThatFit()
    {
        // Three ads: V has only a video, G only a gif, and P only a portrait picture. The network
        // is off from boot, so the first list request fails.
        Boot(AdList(("V", Media("video_ad.mp4"), "", "", ""), ("G", "", Media("gif_ad.gif"), "", ""), ("P", "", "", "", "portrait.png")), offline: true);
        var promo = CalraVo.CrossPromo;
        Host.Wait(1);
        Assert.False(promo.IsInitialized);
        // GetRandomAd gives null until the list has loaded.
        Assert.Null(promo.GetRandomAd(true));
        TestHost.Run("net on");
        Host.Wait(0.1f);
        Assert.True(promo.IsInitialized);

        // Draws forty banner ads. If both V and G can be chosen, missing one of them is very
        // unlikely, and P must never appear among them.
        var forBanner = Enumerable.Range(0, 40).Select(_ => promo.GetRandomAd(true).name).Distinct().OrderBy(n => n);
        Assert.Equal(new[] { "G", "V" }, forBanner);
        // Asking for a popup ad gives P, the only ad with a portrait picture.
        var popupAd = promo.GetRandomAd(false);
        Assert.Equal("P", popupAd.name);
        // A media name is relative to the list's URL.
        Assert.Equal(new Uri(new Uri(CalraVo.Settings.crossPromoListUrl), "portrait.png").AbsoluteUri, popupAd.portrait);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Banner_PlaysAVideoAdRefreshesFromTheCacheAndOpensTheStoreOnClick()
    {
        // A 5 second refresh, so the wait of 1 + 2.6 + 2 = 5.6 seconds below passes one refresh.
        Boot(AdList(("Video Ad Game", Media("video_ad.mp4"), "", "", "")), refreshRate: 5);
        var banner = PlaceBanner();
        var player = banner.transform.Find("Video").GetComponent<VideoPlayer>();
        var group = banner.GetComponent<CanvasGroup>();
        var icon = banner.transform.Find("PlayIcon").GetComponent<RectTransform>();
        Host.Wait(1);

        Assert.True(banner.Loaded);
        Assert.Equal(1, group.alpha);
        Assert.True(group.interactable);
        Assert.Equal("Video Ad Game", banner.transform.Find("Name").GetComponent<TextMeshProUGUI>().text);
        Assert.True(player.isPlaying);
        Assert.True(File.Exists(player.url));
        Assert.False(banner.transform.Find("Gif").gameObject.activeSelf);

        Host.Wait(2.6f);
        // By 3.6 seconds the play icon has moved away from its start.
        Assert.NotEqual(Vector2.zero, icon.anchoredPosition);
        Host.Wait(2);
        // The refresh replays the video from the cache instead of downloading it again.
        Assert.Contains("[CalraVoCrossPromoBanner] Load video from cache: " + Media("video_ad.mp4"), Host.Output);
        Assert.True(player.isPlaying);

        TestHost.Run("click Canvas/Banner(Clone)");
        Host.Wait(0.1f);
        Assert.Contains("[Application] OpenURL https://store/Video Ad Game", Host.Output);
        // Counts every line that starts with the cache-load prefix, not only the one logged after
        // the refresh.
        Assert.Equal(2, Host.Output.Count(l => l.StartsWith("[CalraVoCrossPromoBanner] Load video from cache")));
        Assert.True(player.isPlaying);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Banner_ShowsAGifAdFromADownloadAndFromTheCache()
    {
        // Uses the default refresh rate, so neither banner reloads while the test runs. The first
        // banner fetches the gif, and the second finds it in the cache.
        Boot(AdList(("Gif Ad Game", "", Media("gif_ad.gif"), "", "")));
        var first = PlaceBanner();
        Host.Wait(1);
        var second = PlaceBanner();
        Host.Wait(1);

        foreach (var banner in new[] { first, second })
        {
            Assert.True(banner.Loaded);
            Assert.True(banner.transform.Find("Gif").gameObject.activeSelf);
            Assert.Equal(8, banner.transform.Find("Gif").GetComponent<RawImage>().texture.width);
        }
        Assert.Contains("[CalraVoCrossPromoBanner] Load gif from cache: " + Media("gif_ad.gif"), Host.Output);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Banner_WithoutAnAdForItRemovesItself()
    {
        Boot(AdList(("Picture Only", "", "", Media("landscape.png"), "")));
        var banner = PlaceBanner();
        Host.Wait(0.5f);
        // Uses UnityEngine.Object's bool conversion, which is false once the banner has been
        // destroyed.
        Assert.False(banner);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Popup_ShowsThePictureForTheScreenAndClosesOnAClick()
    {
        // The ad has both a landscape and a portrait picture, so ShowPopup has one for either
        // screen shape.
        Boot(AdList(("Both", "", "", Media("landscape.png"), Media("portrait.png"))));
        int closed = 0;
        Assert.True(CalraVo.CrossPromo.ShowPopup(() => closed++));
        Host.Wait(0.1f);
        var image = Host.Find("CrossPromoPopup(Clone)/AdImage").GetComponent<Image>();
        Assert.True(image.gameObject.activeInHierarchy);
        // After 0.1 seconds the image is still fading in; one second later it is fully opaque.
        Assert.InRange(image.color.a, 0.01f, 0.5f);
        Host.Wait(1);
        Assert.Equal(1, image.color.a);
        Assert.Equal(32, image.sprite.texture.width);
        // The portrait picture stays unloaded, because the popup picked the other picture for this
        // screen.
        Assert.False(CalraVo.CrossPromo.GetRandomAd(false).PortraitTextureLoaded);
        Assert.Equal(0, image.rectTransform.localEulerAngles.z, 3);
        Assert.Equal(Vector3.one, image.rectTransform.localScale);
        // Clicking the picture opens the store, runs the close callback once, and removes the
        // popup.
        TestHost.Run("click CrossPromoPopup(Clone)/AdImage");
        Host.Frame();
        Assert.Contains("[Application] OpenURL https://store/Both", Host.Output);
        Assert.Equal(1, closed);
        Assert.Null(Host.Find("CrossPromoPopup(Clone)/AdImage"));

        // The second popup is closed with CloseButton. That runs the callback again but opens no
        // store, so OpenURL appears only once in the output.
        CalraVo.CrossPromo.ShowPopup(() => closed++);
        Host.Wait(1);
        TestHost.Run("click CrossPromoPopup(Clone)/CloseButton");
        Host.Frame();
        Assert.Equal(2, closed);
        Assert.Single(Host.Output, l => l.StartsWith("[Application] OpenURL"));
        Assert.Null(Host.Find("CrossPromoPopup(Clone)/AdImage"));
        Assert.Empty(Host.Exceptions);
    }
}

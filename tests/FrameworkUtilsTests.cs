/*
 * Exercises utility code: GetBounds over a renderer hierarchy, Domains matching and
 * analytics-tagged URL opening, GETParameters parsing of the page URL, and the singleton base
 * classes. TestSingleton counts its SingletonAwake calls, and TestPersistentSingleton adds nothing
 * to its base. Tests that change static state (analyticsCampaign, absoluteURL, GETParameters) put
 * it back in finally blocks or with Clear, so the next test sees the same start.
 */
using Framework.Utils;
using UnityEngine;
using Xunit;

public class TestSingleton : Singleton<TestSingleton>
{
    public int wakes;
    protected override void SingletonAwake() { wakes++; }
}

public class TestPersistentSingleton : PersistentSingleton<TestPersistentSingleton> {}

public class FrameworkUtilsTests
{
    [Fact]
    public void BoundsCoverTheActiveRenderersAroundTheObject()
    {
        Fw.Boot(() => {});
        var root = new GameObject("Root").AddComponent<SpriteRenderer>();
        root.sprite = Fw.Sprite(200, 200);
        root.transform.position = new Vector3(4, 0, 0);
        var child = new GameObject("Child").AddComponent<SpriteRenderer>();
        child.sprite = root.sprite;
        child.transform.SetParent(root.transform);
        child.transform.localPosition = new Vector3(3, 1, 0);
        var hidden = new GameObject("Hidden").AddComponent<SpriteRenderer>();
        hidden.sprite = root.sprite;
        hidden.transform.SetParent(child.transform);
        hidden.transform.localPosition = new Vector3(0, 50, 0);
        hidden.gameObject.SetActive(false);

        // The numbers fit 2x2-unit sprites. Root spans x 3 to 5, y −1 to 1, and the child at world
        // (7, 1) spans x 6 to 8, y 0 to 2. The union is 5 by 3 with world centre (5.5, 0.5), or
        // (1.5, 0.5) relative to root. The inactive Hidden renderer is left out.
        var local = GoUtils.GetBounds(root.gameObject);
        Fw.Near(new Vector3(1.5f, 0.5f, 0), local.center);
        Fw.Near(new Vector3(5, 3, 0), local.size);
        Fw.Near(new Vector3(5.5f, 0.5f, 0), GoUtils.GetBounds(root.gameObject, true).center);
        // An object with no renderer gives zero-size bounds at its world position.
        Assert.Equal(new Bounds(new Vector3(1, 2, 3), Vector3.zero), GoUtils.GetBounds(new GameObject { transform = { position = new Vector3(1, 2, 3) } }, true));
    }

    [Fact]
    public void DomainsMatchTheCurrentDomainAndOpenTaggedUrls()
    {
        Fw.Boot(() => {});
        Assert.True(Domains.MatchDomains("example.org", "LOCALHOST"));
        Assert.False(Domains.MatchDomains("host", "calhost"));
        // utm_source is the current host and utm_medium is the second argument.
        Assert.Equal("http://localhost/more?utm_source=localhost&utm_medium=moregames", Domains.GetAnalyticsUrl("http://localhost/more", "moregames"));

        // A campaign set for one call appears as utm_campaign ahead of source and medium. It is
        // reset in finally so later URLs are untagged.
        Domains.analyticsCampaign = "spring";
        try { Domains.OpenUrlWithAnalytics("http://localhost/more", "menu"); }
        finally { Domains.analyticsCampaign = string.Empty; }
        Domains.OpenUrl("http://localhost/");

        // Each opened URL shows up as an output line, checked as the last two.
        Assert.Equal(new[] { "[Application] OpenURL http://localhost/more?utm_campaign=spring&utm_source=localhost&utm_medium=menu", "[Application] OpenURL http://localhost/" },
            Host.Output.GetRange(Host.Output.Count - 2, 2));
    }

    [Fact]
    public void GetParametersAreParsedFromThePageUrlOnce()
    {
        Fw.Boot(() => {});
        GETParameters.Clear();
        // A value added before Initialize wins over the URL's mode=app. Of the two src entries,
        // the first is kept, "%20" is decoded to a space, and a bare key like debug gets an empty
        // string instead of the default.
        GETParameters.AddValue("mode", "web");
        Application.absoluteURL = "http://localhost/game/index.html?src=portal&mode=app&src=again&name=a%20b&debug";
        try
        {
            GETParameters.Initialize();
            // A second Initialize with a different URL changes nothing, so the values stay those
            // of the first parse.
            Application.absoluteURL = "http://localhost/?src=other";
            GETParameters.Initialize();
        }
        finally { Application.absoluteURL = ""; }

        Assert.Equal("portal", GETParameters.GetValue("src"));
        Assert.Equal("web", GETParameters.GetValue("mode"));
        Assert.Equal("a b", GETParameters.GetValue("name"));
        Assert.True(GETParameters.HasKey("debug"));
        Assert.Equal("", GETParameters.GetValue("debug", "none"));
        Assert.False(GETParameters.HasKey("lang"));
        Assert.Equal("en", GETParameters.GetValue("lang", "en"));
        GETParameters.Clear();
    }

    [Fact]
    public void SingletonsKeepTheFirstInstanceAndOnlyThePersistentOneSurvivesALoad()
    {
        TestSingleton first = null;
        TestPersistentSingleton persistent = null;
        Fw.Boot(() =>
        {
            first = new GameObject("First").AddComponent<TestSingleton>();
            new GameObject("Second").AddComponent<TestSingleton>();
            var parent = new GameObject("Parent");
            // The persistent instance starts under a parent, and the asserts show it ends up at
            // the root.
            persistent = new GameObject("Persistent").AddComponent<TestPersistentSingleton>();
            persistent.transform.SetParent(parent.transform);
            new GameObject("Copy").AddComponent<TestPersistentSingleton>();
        });
        Host.Frame();

        // The first instance stays as Get and wakes once. The later duplicates of both types are
        // destroyed.
        Assert.Same(first, TestSingleton.Get);
        Assert.Equal(1, first.wakes);
        Assert.Null(Host.Find("Second"));
        Assert.Same(persistent, TestPersistentSingleton.Get);
        Assert.Null(persistent.transform.parent);
        Assert.Null(Host.Find("Copy"));

        var (oldFirst, oldPersistent) = (first, persistent);
        // Reloading runs the registered build again, so first and persistent now point to fresh
        // instances. The old TestSingleton is gone and the new one is Get. The old persistent
        // instance survives and stays Get, while its new copy is destroyed.
        UnityEngine.SceneManagement.SceneManager.LoadScene(FwTest.Scene);
        Host.Frame();
        Host.Frame();
        Assert.True(oldFirst == null);
        Assert.Same(first, TestSingleton.Get);
        Assert.False(oldPersistent == null);
        Assert.Same(oldPersistent, TestPersistentSingleton.Get);
        Assert.True(persistent == null);
        Assert.Empty(Host.Exceptions);
    }
}

/*
 * Boots without answering the consent popup and clicks through it by hand. Play stays disabled
 * until both the age toggle and the consent toggle are set. Once the popup closes, consent is
 * logged, the analytics, attribution and banner services start, and only the main menu is showing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameStartTests
{
    [Fact]
    public void BootsToTheMainMenuThroughTheConsentPopup()
    {
        GameHost.Boot(answerConsent: false);
        Assert.Contains("[CalraVoGDPR] Show consent dialog", Host.Output);
        var play = Host.Find(GameHost.Popup + "PlayButton").GetComponent<UnityEngine.UI.Button>();
        TestHost.Run("click " + GameHost.Popup + "AgePanel/AgeToggle");
        // The age toggle alone is not enough: the consent toggle is needed too.
        Assert.False(play.interactable);
        TestHost.Run("click " + GameHost.Popup + "ConsentToggle", "click " + GameHost.Popup + "PlayButton");
        Host.Wait(0.5f);

        // Host.Find returns null once the popup is destroyed.
        Assert.Null(Host.Find(GameHost.Popup + "PlayButton"));
        Assert.Contains("[CalraVo] Consent has been given: True", Host.Output);
        Assert.Contains("[GameAnalytics] Initialized", Host.Output);
        Assert.Contains("[Tenjin] OptIn", Host.Output);
        Assert.Contains("[MoPub] Banner shown: android-banner-unit", Host.Output);
        Assert.True(Host.Find("Canvas/MainMenu").activeInHierarchy);
        Assert.False(Host.Find("Canvas/LoadingMenu").activeInHierarchy);
        Assert.False(Host.Find("Canvas/Hud").activeSelf);
        // Host.Show lists each visible control as "path: [kind]".
        Assert.Contains(Host.Show(), line => line == "Canvas/MainMenu/Play: [Button]");
        Assert.Empty(Host.Exceptions);
    }
}

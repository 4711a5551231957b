extern alias Toolkit;
using SNLibrary;
using UnityEngine;

/// <summary>
/// Boots the game's start as a fresh run of the program: new PlayerPrefs unless kept, the consent popup answered.
/// </summary>
public static class GameHost
{
    public const string Popup = "GDPRConsentPopup(Clone)/Content/";
    public const string Touch = "Canvas/Joystick/TouchZone";

    public static void Boot(bool answerConsent = true, bool newData = true, System.Action configure = null)
    {
        TestHost.ForgetStatics(typeof(SN), "_manager", "_settings");
        TestHost.ForgetStatics(typeof(Toolkit::BrilaBex.CalraVo), "_isInitialized");
        TestHost.Boot(() => { GameStart.Register(); configure?.Invoke(); }, GameStart.ScenePath, newData);
        Host.Wait(1);
        if (answerConsent)
        {
            TestHost.Run("click " + Popup + "AgePanel/AgeToggle", "click " + Popup + "ConsentToggle", "click " + Popup + "PlayButton");
            Host.Wait(0.5f);
        }
    }

    // Starts a round from the main menu and waits until the joystick takes input.
    public static void Play()
    {
        TestHost.Run("click Canvas/MainMenu/Play");
        Host.Wait(1.5f);
    }

    // Pulls the joystick from the screen point (x, y) by (dx, dy) and lets go.
    public static void Throw(float x, float y, float dx, float dy)
    {
        TestHost.Run($"down {Touch} {x} {y}", $"drag {Touch} {x + dx / 2} {y + dy / 2}", $"drag {Touch} {x + dx} {y + dy}", $"up {Touch} {x + dx} {y + dy}");
    }
}

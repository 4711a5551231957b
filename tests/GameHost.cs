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
        var calraVo = typeof(Toolkit::BrilaBex.CalraVo);
        TestHost.ForgetStatics(calraVo, "_isInitialized", "OnInitializationComplete", "OnInternetConnect", "<Ads>k__BackingField", "<AppRater>k__BackingField");
        TestHost.ForgetStatics(calraVo.Assembly.GetType("BrilaBex.InternalEvents"), "OnGamePlayed", "OnGameStarted", "onPremiumEnabled");
        TestHost.Boot(() => { GameStart.Register(); configure?.Invoke(); }, GameStart.ScenePath, newData);
        Host.Wait(1);
        if (answerConsent)
        {
            TestHost.Run("click " + Popup + "AgePanel/AgeToggle", "click " + Popup + "ConsentToggle", "click " + Popup + "PlayButton");
            Host.Wait(0.5f);
        }
    }

    public static void WaitUntil(System.Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds && !condition(); t += 0.1f) Host.Wait(0.1f);
        Xunit.Assert.True(condition());
    }

    // Starts a round from the main menu and waits until the joystick takes input.
    public static void Play()
    {
        TestHost.Run("click Canvas/MainMenu/Play");
        Host.Wait(1.5f);
    }

    // Aims as a player would: drags the joystick so the player's spear leaves at the angle (radians from +x) with the
    // speed that carries its tip (0.55 ahead of the spear's origin, turning with its velocity) to the target.
    public static void ThrowAt(Vector3 target, float angle)
    {
        var thrower = GameManager.main.player.thrower;
        float bone = angle + (thrower.transform.localRotation.y > 0 ? 1 : -1) * Mathf.PI / 2;
        var start = thrower.transform.position + 0.35f * new Vector3(Mathf.Cos(bone), Mathf.Sin(bone));
        float g = -Physics.gravity.y, c = Mathf.Cos(angle), speed = 0;
        var aim = target;
        for (int i = 0; i < 4; i++)
        {
            float dx = aim.x - start.x, dy = aim.y - start.y;
            speed = Mathf.Sqrt(g * dx * dx / (2 * c * c * (dx * Mathf.Tan(angle) - dy)));
            float t = dx / (speed * c);
            aim = target - 0.55f * new Vector3(speed * c, speed * Mathf.Sin(angle) - g * t).normalized;
        }
        float distance = (speed - Consts.MIN_THROW_POWER) / (Consts.MAX_THROW_POWER - Consts.MIN_THROW_POWER) * 150;
        Throw(960, 540, -c * distance, -Mathf.Sin(angle) * distance);
    }

    // Pulls the joystick from the screen point (x, y) by (dx, dy) and lets go.
    public static void Throw(float x, float y, float dx, float dy)
    {
        TestHost.Run($"down {Touch} {x} {y}", $"drag {Touch} {x + dx / 2} {y + dy / 2}", $"drag {Touch} {x + dx} {y + dy}", $"up {Touch} {x + dx} {y + dy}");
    }
}

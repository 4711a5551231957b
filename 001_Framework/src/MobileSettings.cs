/*
 * Static store-related settings: a persisted flag for whether the game was rated, the time a rate
 * prompt may next appear, and store link strings.
 */
using Framework.Utils;

public class MobileSettings
{
    public static PlayerPrefBool gameRated = new PlayerPrefBool("game_rated2", false);
    public static float nextRateUsShowTime = -1f;

    public static string PACKAGE_NAME = "com.allera.JavelinFighting";
    /// <summary>
    /// Built once during static initialization, so a later change to PACKAGE_NAME is not reflected
    /// here.
    /// </summary>
    public static string PLAY_MARKET_URL = "market://details?id=" + PACKAGE_NAME;
    public static string PLAY_MARKET_MOREGAMES = "market://search?q=pub:AlleRa";

    public static string RATE_US_MESSAGE = "Please take a moment to rate Javelin Fighting. Thanks for your support!";

    public static void SetGameRated()
    {
        gameRated.ValueSave = true;
    }

    public static void QueueNextRateDialog()
    {
        nextRateUsShowTime = UnityEngine.Time.realtimeSinceStartup + 3.5f*60.0f; //3.5 minutes in seconds
    }
}

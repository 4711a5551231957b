/*
 * Editor-created asset holding analytics keys, ad unit ids and timing values for ads, the app
 * rater and cross promotion; this class only declares the fields and their defaults.
 */
using UnityEngine;

namespace BrilaBex
{
  /// <summary>
  /// The default fileName places new assets in a Resources folder, the only place Resources.Load
  /// can find them.
  /// </summary>
  [CreateAssetMenu(fileName = "Assets/Resources/CalraVoSettings", menuName = "Framework/Mobile/CalraVo Settings", order = 1000)]
  public class CalraVoSettings : ScriptableObject
  {
    [Header("GameAnalytics")]
    [Tooltip("Your GameAnalytics Ios Game Key - copy/paste from the GA website")]
    public string gameAnalyticsIosGameKey;
    [Tooltip("Your GameAnalytics Ios Secret Key - copy/paste from the GA website")]
    public string gameAnalyticsIosSecretKey;
    [Tooltip("Your GameAnalytics Android Game Key - copy/paste from the GA website")]
    public string gameAnalyticsAndroidGameKey;
    [Tooltip("Your GameAnalytics Android Secret Key - copy/paste from the GA website")]
    public string gameAnalyticsAndroidSecretKey;

    public GameObject gameAnalyticsPrefab;

    [Header("MoPub Ad Units")]
    public bool debugAds = false;
    /// <summary>
    /// A blank ad unit field means that kind of ad is left out.
    /// </summary>
    [Tooltip("Leave the field blank if you don't want a certain kind of ads in your game")]
    public AdvertUnits iosAdUnits;
    [Tooltip("Leave the field blank if you don't want a certain kind of ads in your game")]
    public AdvertUnits androidAdUnits;

    [Header("App Rater")]
    [Tooltip("Apple Store Id of the game")]
    public string appleStoreId;

    [Space]
    public string applovinSdkKey = string.Empty;

    /// <summary>
    /// Interstitial timing defaults: 30 seconds before the first one, 30 seconds between later
    /// ones, and a game count of 2.
    /// </summary>
    [Space]
    public float delayInSecondsBeforeFirstInterstitialAd = 30f;
    public float delayInSecondsBetweenInterstitialAds = 30f;
    public int maxGamesBetweenInterstitialAds = 2;

    [Tooltip("Minimum delay when the App Rater can be displayed after the launch of the game (in seconds)")]
    public int appRaterDelayAfterLaunchInSeconds = 60;
    [Tooltip("Minimum delay between two App Rater displays (in seconds)")]
    public int appRaterPostponeCooldownInSeconds = 60 * 60 * 24;
    /// <summary>
    /// Zero disables the App Rater after a game.
    /// </summary>
    [Tooltip("Minimum number of games at which the App Rater will starts to be shown.If 0, the App Rater will never be shown after a game played")]
    public int appRaterMinimumNumberOfGamesPlayed = 5;

    [Header("Cross promo")]
    [Tooltip("Delay between cross promo banner renewal")]
    public float crossPromoBannerRefreshRate = 30f;
    public string crossPromoListUrl;
  }
}

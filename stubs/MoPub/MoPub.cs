// Stand-in for the MoPub ad SDK: init raises OnSdkInitalizedEvent, an EU user whose consent is kept in PlayerPrefs, banner and interstitial calls printed.
using System;
using UnityEngine;

public static class MoPubManager {
    public static event Action<string> OnSdkInitalizedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;

    static MoPubManager () {
        Host.ResetHooks += () => { OnSdkInitalizedEvent = null; OnInterstitialLoadedEvent = null; OnInterstitialDismissedEvent = null; };
    }

    internal static void RaiseSdkInitialized (string adUnitId) { OnSdkInitalizedEvent?.Invoke(adUnitId); }
    internal static void RaiseInterstitialLoaded (string adUnitId) { OnInterstitialLoadedEvent?.Invoke(adUnitId); }
    internal static void RaiseInterstitialDismissed (string adUnitId) { OnInterstitialDismissedEvent?.Invoke(adUnitId); }
}

public static class MoPubAndroid {
    const string PrefsConsent = "MoPub.CanCollectPersonalInfo";

    // The stand-in user is in the EU.
    public static bool? IsGdprApplicable { get { return true; } }

    public static bool CanCollectPersonalInfo { get { return PlayerPrefs.GetInt(PrefsConsent, 0) == 1; } }

    public static void InitializeSdk (string anyAdUnitId) {
        Debug.Log("[MoPub] SDK initialized with ad unit " + anyAdUnitId);
        MoPubManager.RaiseSdkInitialized(anyAdUnitId);
    }

    public static class PartnerApi {
        public static void GrantConsent () { SetConsent(true); }
        public static void RevokeConsent () { SetConsent(false); }

        static void SetConsent (bool granted) {
            PlayerPrefs.SetInt(PrefsConsent, granted ? 1 : 0);
            PlayerPrefs.Save();
            Debug.Log("[MoPub] Consent " + (granted ? "granted" : "revoked"));
        }
    }

    // A created banner stays hidden until ShowBanner(id, true).
    public static void CreateBanner (string adUnitId) {
        Debug.Log("[MoPub] Banner loaded: " + adUnitId);
    }

    public static void ShowBanner (string adUnitId, bool shouldShow) {
        Debug.Log("[MoPub] Banner " + (shouldShow ? "shown: " : "hidden: ") + adUnitId);
    }

    // Loads at once; showing closes at once, as if the user dismissed it.
    public static void RequestInterstitialAd (string adUnitId) {
        Debug.Log("[MoPub] Interstitial loaded: " + adUnitId);
        MoPubManager.RaiseInterstitialLoaded(adUnitId);
    }

    public static void ShowInterstitialAd (string adUnitId) {
        Debug.Log("[MoPub] Interstitial shown: " + adUnitId);
        Debug.Log("[MoPub] Interstitial dismissed: " + adUnitId);
        MoPubManager.RaiseInterstitialDismissed(adUnitId);
    }
}

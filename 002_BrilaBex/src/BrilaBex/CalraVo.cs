/*
 * Boots the mobile services once per app run. Awake builds the static service objects, loads the
 * settings asset, starts an internet watcher and the app rater, then starts MoPub with one ad
 * unit. When MoPub reports that it is initialized, GDPR consent is requested on the next frame.
 * The consent result decides whether GameAnalytics and the analytics wrapper start, while Tenjin
 * and ads start either way, and OnInitializationComplete is raised last. The single instance also
 * hosts coroutines for other classes, offering delayed calls and a queue of actions that run when
 * connectivity returns.
 */
using GameAnalyticsSDK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrilaBex {
    /// <summary>
    /// The very low execution order makes this Awake run before scripts with a higher order, so the
    /// static services exist when those scripts read them.
    /// </summary>
    [DefaultExecutionOrder(-99999)]
    public class CalraVo : MonoBehaviour {
        [SerializeField] internal GameObject _crossPromoPopupPrefab;
        [SerializeField] internal GameObject _gdprConsentPrefab;

        /// <summary>
        /// Loaded from Resources in Awake. The static Settings property reads it through _instance,
        /// so reading it before this Awake has run dereferences null.
        /// </summary>
        internal CalraVoSettings _settings;

        WaitForSecondsRealtime _waitFor1Second;

        internal static CalraVo _instance;
        /// <summary>
        /// Static so that a second CalraVo, even one created after a scene load, sees that the
        /// first one already initialized and destroys itself.
        /// </summary>
        static bool _isInitialized;

        public static CalraVoAdvert Ads { get; internal set; }
        public static CalraVoAnalytics Analytics { get; internal set; }
        public static CalraVoPremium Premium { get; internal set; }
        public static CalraVoCrossPromo CrossPromo { get; internal set; }
        public static CalraVoGDPR GDPR { get; internal set; }
        public static AppRater AppRater { get; internal set; }

        public static System.Action OnInitializationComplete;
        public static System.Action OnInternetConnect;

        public static CalraVoSettings Settings { get { return _instance._settings; } }

        /// <summary>
        /// Actions queued by InvokeAfterInternetConnected. CheckInternetAvailability runs them and
        /// clears the list on the next switch to a reachable network.
        /// </summary>
        List<System.Action> _callWhenInternetConnected = new List<System.Action>();

        AdvertUnits _debugAdUnits = new AdvertUnits(
            "YOUR_DEBUG_BANNER_AD_UNIT_ID",
            "YOUR_DEBUG_INTERSTITIAL_AD_UNIT_ID",
            "YOUR_DEBUG_REWARDED_VIDEO_AD_UNIT_ID"
        );

        public bool IsSupported {
            get {
                return true;
            }
        }

        void Awake () {
            // DontDestroyOnLoad only keeps root objects alive, so a nested prefab is rejected
            // outright.
            if (transform != transform.root) {
                throw new System.Exception("CalraVo prefab HAS to be at the ROOT level!");
            }

            // The guard comes before every assignment, so a duplicate never replaces _instance or
            // the static services.
            if (_isInitialized) {
                Debug.LogError($"[{nameof(CalraVo)}] CalraVo is already initialized! Please avoid creating multiple instance of CalraVo. This object will be destroyed...");
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);

            // The realtime wait is cached once and reused by the one-second polling loop. It keeps
            // counting while Time.timeScale is 0.
            _waitFor1Second = new WaitForSecondsRealtime(1);

            _instance = this;

            _settings = Resources.Load<CalraVoSettings>("CalraVoSettings");

            Ads = new CalraVoAdvert();
            Analytics = new CalraVoAnalytics();
            Premium = new CalraVoPremium();
            CrossPromo = new CalraVoCrossPromo();
            GDPR = new CalraVoGDPR();
            AppRater = new AppRater();

            // A missing settings asset stops Awake here, before the watcher coroutine, AppRater,
            // cross promo or MoPub setup starts.
            if (_settings == null) {
                throw new System.Exception($"Can't find {nameof(CalraVo)} settings file. Please check you have created the file using Assets/Create/Framework/Mobile/{nameof(CalraVo)} Settings");
            }

            StartCoroutine(CheckInternetAvailability());

            Debug.Log($"[{nameof(CalraVo)}] Initializing {nameof(CalraVo)}");

            _isInitialized = true;

            Debug.Log($"[{nameof(CalraVo)}] Initializing AppRater-RateBox");
            AppRater.Initialize(
                _settings.appleStoreId,
                Application.identifier,
                _settings.appRaterDelayAfterLaunchInSeconds,
                _settings.appRaterPostponeCooldownInSeconds,
                _settings.appRaterMinimumNumberOfGamesPlayed
            );

            // Cross promo loading runs as its own coroutine on this object, apart from the MoPub
            // and consent chain.
            if (CrossPromo.IsSupported) {
                StartCoroutine(CrossPromo.Init());
            }

            // The handler is subscribed before InitializeMoPub initializes the SDK so the event cannot
            // be missed. It unsubscribes itself after the first call.
            MoPubManager.OnSdkInitalizedEvent += OnMoPubInitialized;

            InitializeMoPub();
        }

        void Start () {
        }

        /// <summary>
        /// Picks the ad unit id that MoPub is initialized with. Debug units replace the Android
        /// ones only when debugAds is set and the build is a development build. After that the
        /// first non-empty id of banner, interstitial and rewarded is used. For example, with an
        /// empty banner id and a set interstitial id, the interstitial id is passed.
        /// </summary>
        void InitializeMoPub () {
            // Determine the ad unit id to use for MoPub initialization
            AdvertUnits units = _settings.androidAdUnits;
            if (_settings.debugAds && UnityEngine.Debug.isDebugBuild) {
                Debug.Log($"[{nameof(CalraVo)}] Enable debug ad units");
                units = _debugAdUnits;
            }

            string adUnit;
            if (!string.IsNullOrEmpty(units.bannerAdUnit)) {
                adUnit = units.bannerAdUnit;
            } else if (!string.IsNullOrEmpty(units.interstitialAdUnit)) {
                adUnit = units.interstitialAdUnit;
            } else if (!string.IsNullOrEmpty(units.rewardedVideoAdUnit)) {
                adUnit = units.rewardedVideoAdUnit;
            } else {
                // With no id at all this throws, so OnMoPubInitialized never runs and consent,
                // analytics and ads are never set up.
                throw new System.Exception("Please provide at least 1 ad unit id");
            }

            Debug.Log($"[{nameof(CalraVo)}] Initializing MoPub with adUnit: " + adUnit);

            MoPubAndroid.InitializeSdk(adUnit);
        }

        /// <summary>
        /// Continues the startup chain by handing GDPR to a coroutine instead of calling it from
        /// inside the SDK event.
        /// </summary>
        void OnMoPubInitialized (string adUnitId) {
            Debug.Log($"[{nameof(CalraVo)}] MoPub Initialized");
            MoPubManager.OnSdkInitalizedEvent -= OnMoPubInitialized;

            StartCoroutine(InitializeGDPR());
        }

        IEnumerator InitializeGDPR () {
            // Waiting one frame moves GDPR.Init out of the SDK callback and into the next frame's
            // coroutine step.
            yield return null;

            GDPR.Init(OnConsentGiven);
        }

        void OnConsentGiven (bool gdprApplicable, bool explicitConsent) {
            // Consent counts as given when the user agreed or GDPR does not apply. Applicable true
            // with explicit false gives false; applicable false gives true whatever the user
            // chose.
            bool finalConsentStatus = explicitConsent || !gdprApplicable;

            Debug.Log($"[{nameof(CalraVo)}] Consent has been given: " + finalConsentStatus);

            // Without consent, GameAnalytics and the analytics wrapper are not started in this
            // run. Tenjin still connects, with consent set to false, and ads still start.
            if (finalConsentStatus) {
                InitGameAnalytics();

                Debug.Log($"[{nameof(CalraVo)}] Initializing Analytics");
                Analytics.Initialize();
            }

            Debug.Log($"[{nameof(CalraVo)}] Connection to Tenjin...");
            TenjinWrapper.Connect();
            TenjinWrapper.SetConsent(finalConsentStatus);

            Debug.Log($"[{nameof(CalraVo)}] Initializing Ads");
            // Same debug-unit choice as InitializeMoPub, so ads use the same unit set that MoPub
            // was started with.
            AdvertUnits units = _settings.androidAdUnits;
            if (_settings.debugAds && UnityEngine.Debug.isDebugBuild) {
                units = _debugAdUnits;
            }
            Ads.Init(units);
            Ads.SetInterstitialAdsDisplayConditions(
                _settings.delayInSecondsBeforeFirstInterstitialAd, // delayInSecondsBeforeInterstitialAdvert
                _settings.delayInSecondsBetweenInterstitialAds, // minimalDelayInSecondsBetweenInterstitialAdverts
                _settings.maxGamesBetweenInterstitialAds // maxGamesBetweenInterstitialAdverts
            );

            // Raised only after ads are configured. It is a plain static delegate, so handlers
            // added after this call miss it.
            OnInitializationComplete?.Invoke();
        }

        /// <summary>
        /// Creates GameAnalytics from the settings prefab and writes the Android keys and log flags
        /// into SettingsGA before activating the copy and calling Initialize. It throws if a
        /// GameAnalytics object already exists in the scene.
        /// </summary>
        void InitGameAnalytics () {
            Debug.Log($"[{nameof(CalraVo)}] Initializing GameAnalytics");

            GameAnalyticsSDK.GameAnalytics ga = FindObjectOfType<GameAnalyticsSDK.GameAnalytics>();

            if (ga == null) {
                ga = Instantiate(_settings.gameAnalyticsPrefab.GetComponent<GameAnalyticsSDK.GameAnalytics>());
                
                // Both keys must be non-empty. Otherwise any existing Android entry is removed
                // from SettingsGA.
                if (!_settings.gameAnalyticsAndroidGameKey.Equals(string.Empty)
                   && !_settings.gameAnalyticsAndroidSecretKey.Equals(string.Empty)) {
                   AddOrUpdatePlatform(RuntimePlatform.Android, _settings.gameAnalyticsAndroidGameKey, _settings.gameAnalyticsAndroidSecretKey);
                } else {
                   RemovePlatform(RuntimePlatform.Android);
                }

                GameAnalytics.SettingsGA.InfoLogBuild = true;
                GameAnalytics.SettingsGA.InfoLogEditor = false;

                ga.gameObject.SetActive(true);

                GameAnalytics.Initialize();
            } else {
                throw new System.Exception("Looks like GameAnalytics has been added manually to the scene. please remove your GameAnalytics object");
            }
        }

        /// <summary>
        /// Platforms, game keys, secret keys and Build are addressed by the same index. The index
        /// looked up after AddPlatform therefore selects this platform's entry in each of them.
        /// </summary>
        void AddOrUpdatePlatform (RuntimePlatform platform, string gameKey, string secretKey) {
            if (!GameAnalytics.SettingsGA.Platforms.Contains(platform)) {
                GameAnalytics.SettingsGA.AddPlatform(platform);
            }

            int index = GameAnalytics.SettingsGA.Platforms.IndexOf(platform);
            GameAnalytics.SettingsGA.UpdateGameKey(index, gameKey);
            GameAnalytics.SettingsGA.UpdateSecretKey(index, secretKey);
            // The build string reported for the platform is the app's version.
            GameAnalytics.SettingsGA.Build[index] = Application.version;
        }

        void RemovePlatform (RuntimePlatform platform) {
            if (GameAnalytics.SettingsGA.Platforms.Contains(platform)) {
                int index = GameAnalytics.SettingsGA.Platforms.IndexOf(platform);
                GameAnalytics.SettingsGA.RemovePlatformAtIndex(index);
            }
        }

        /// <summary>
        /// On resume (pauseStatus false) Tenjin connects again; pausing does nothing.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) {
            if (!pauseStatus) {
                TenjinWrapper.Connect();
            }
        }

        /// <summary>
        /// Polls reachability once per real-time second and acts only on changes. The state at
        /// start is the baseline, so being online at launch fires nothing. Only a change into a
        /// reachable state runs OnInternetConnect and the queued actions.
        /// </summary>
        IEnumerator CheckInternetAvailability () {
            NetworkReachability reachability = Application.internetReachability;

            while (true) {
                if (reachability != Application.internetReachability) {
                    reachability = Application.internetReachability;

                    if (reachability != NetworkReachability.NotReachable) {
                        OnInternetConnect?.Invoke();

                        try {
                            foreach (var method in _callWhenInternetConnected) {
                                method();
                            }

                            // Clearing after the loop means each queued action runs once. If one
                            // throws, the later ones are skipped and the list is kept, so all of
                            // them run again on the next reconnect.
                            _callWhenInternetConnected.Clear();
                        } catch (System.Exception ex) {
                            Debug.Log($"[{nameof(CalraVo)}] Something goes wrong in methods, which must called after internet connected: " + ex);
                        }
                    }
                }

                yield return _waitFor1Second;
            }
        }

        /// <summary>
        /// The action waits for the next change to a reachable network. It does not run at once,
        /// even if the device is already online.
        /// </summary>
        internal void InvokeAfterInternetConnected (System.Action method) {
            _callWhenInternetConnected.Add(method);
        }

        /// <summary>
        /// Both delay helpers use real time, so Time.timeScale neither slows nor pauses them. Here
        /// the factory is called only after the delay, so the inner coroutine is created at that
        /// point.
        /// </summary>
        internal void RunCoroutineAfterSeconds (System.Func<IEnumerator> coroutine, float delay) {
            StartCoroutine(RunCoroutineAfterSecondsCoroutine(coroutine, delay));
        }
        /// <summary>
        /// Returns the Coroutine so that the caller can stop it before the delay ends.
        /// </summary>
        internal Coroutine InvokeAfterSeconds (System.Action methodToInvoke, float delay) {
            return StartCoroutine(InvokeAfterSecondsCoroutine(methodToInvoke, delay));
        }

        IEnumerator RunCoroutineAfterSecondsCoroutine (System.Func<IEnumerator> coroutine, float delay) {
            yield return new WaitForSecondsRealtime(delay);
            // The inner coroutine also runs on this persistent object, so it is not stopped by the
            // caller's destruction.
            StartCoroutine(coroutine());
        }

        IEnumerator InvokeAfterSecondsCoroutine (System.Action methodToInvoke, float delay) {
            yield return new WaitForSecondsRealtime(delay);
            methodToInvoke();
        }
    }
}

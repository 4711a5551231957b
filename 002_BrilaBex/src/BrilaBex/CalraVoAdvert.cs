using UnityEngine;

namespace BrilaBex {
    /// <summary>
    /// MoPub banner and interstitial. A premium user gets no ads: nothing is created, shown or
    /// requested for him, and enabling premium hides the banner at once. ShowBanner may come
    /// before Init (consent still pending); the wish is kept and applied when the banner exists.
    /// </summary>
    public class CalraVoAdvert {
        AdvertUnits _units;
        bool _bannerCreated;
        bool _bannerWanted;
        bool _interstitialReady;

        float _delayBeforeFirstInterstitial;
        float _minDelayBetweenInterstitials;
        int _maxGamesBetweenInterstitials;

        bool _interstitialShownOnce;
        float _lastInterstitialTime;
        int _gamesSinceInterstitial;

        public CalraVoAdvert () {
            InternalEvents.OnGamePlayed += OnGamePlayed;
            InternalEvents.onPremiumEnabled += OnPremiumEnabled;
        }

        bool IsPremium { get { return CalraVo.Premium.IsPremium; } }

        public void Init (AdvertUnits units) {
            _units = units;

            if (IsPremium) {
                Debug.Log($"[{nameof(CalraVoAdvert)}] Premium user: no ads");
                return;
            }

            if (!string.IsNullOrEmpty(_units.bannerAdUnit)) {
                MoPubAndroid.CreateBanner(_units.bannerAdUnit);
                _bannerCreated = true;

                MoPubAndroid.ShowBanner(_units.bannerAdUnit, _bannerWanted);
            }

            if (!string.IsNullOrEmpty(_units.interstitialAdUnit)) {
                MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoaded;
                MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissed;

                MoPubAndroid.RequestInterstitialAd(_units.interstitialAdUnit);
            }
        }

        /// <summary>
        /// The first interstitial waits delayBeforeFirst seconds after launch. After that one
        /// waits minimalDelayBetween seconds since the last, unless maxGamesBetween games have
        /// been played since it (0 or less: no games cap).
        /// </summary>
        public void SetInterstitialAdsDisplayConditions (float delayInSecondsBeforeInterstitialAdvert, float minimalDelayInSecondsBetweenInterstitialAdverts, int maxGamesBetweenInterstitialAdverts) {
            _delayBeforeFirstInterstitial = delayInSecondsBeforeInterstitialAdvert;
            _minDelayBetweenInterstitials = minimalDelayInSecondsBetweenInterstitialAdverts;
            _maxGamesBetweenInterstitials = maxGamesBetweenInterstitialAdverts;
        }

        public void ShowBanner () {
            _bannerWanted = true;

            if (_bannerCreated && !IsPremium) {
                MoPubAndroid.ShowBanner(_units.bannerAdUnit, true);
            }
        }

        public void HideBanner () {
            _bannerWanted = false;

            if (_bannerCreated) {
                MoPubAndroid.ShowBanner(_units.bannerAdUnit, false);
            }
        }

        /// <summary>
        /// True when an interstitial was shown; false when premium, none is loaded yet, or the
        /// display conditions forbid it.
        /// </summary>
        public bool ShowInterstitial () {
            if (IsPremium || !_interstitialReady) {
                return false;
            }

            float now = Time.realtimeSinceStartup;

            if (!_interstitialShownOnce) {
                if (now < _delayBeforeFirstInterstitial) {
                    return false;
                }
            } else if (now - _lastInterstitialTime < _minDelayBetweenInterstitials) {
                if (_maxGamesBetweenInterstitials <= 0 || _gamesSinceInterstitial < _maxGamesBetweenInterstitials) {
                    return false;
                }
            }

            _interstitialShownOnce = true;
            _lastInterstitialTime = now;
            _gamesSinceInterstitial = 0;
            _interstitialReady = false;

            MoPubAndroid.ShowInterstitialAd(_units.interstitialAdUnit);

            InternalEvents.OnInterstitialShown?.Invoke();

            return true;
        }

        void OnGamePlayed (int score, bool newBest) {
            _gamesSinceInterstitial++;
        }

        void OnPremiumEnabled () {
            if (_bannerCreated) {
                MoPubAndroid.ShowBanner(_units.bannerAdUnit, false);
            }
        }

        void OnInterstitialLoaded (string adUnitId) {
            if (adUnitId == _units.interstitialAdUnit) {
                _interstitialReady = true;
            }
        }

        void OnInterstitialDismissed (string adUnitId) {
            // The next interstitial is loaded as soon as the shown one is closed.
            if (adUnitId == _units.interstitialAdUnit && !IsPremium) {
                MoPubAndroid.RequestInterstitialAd(_units.interstitialAdUnit);
            }
        }
    }
}

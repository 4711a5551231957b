/*
 * Shows one cross-promotion ad at a time, as a looping video or gif with the game's name. It swaps
 * in another random ad on a timer and after each click. Start waits for the cross-promo service to
 * be initialized before the first Fetch. Fetch either queues itself until the network returns or
 * runs FetchCoroutine, which downloads media into the cache when needed, fills the right holder
 * and calls InternalOnLoaded. Visibility goes through a CanvasGroup: Show reveals a loaded banner
 * or marks it to appear on load, and Hide cancels that.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using DG.Tweening;

namespace BrilaBex {
    public class CalraVoCrossPromoBanner : MonoBehaviour {
        public System.Action onLoaded;

        [Space]
        [SerializeField] CalraVoVideoPlayerUI _videoPlayer;
        [SerializeField] UniGifImage _gifHolder;
        [SerializeField] TextMeshProUGUI _name;
        [SerializeField] RectTransform _playButtonIcon;
        /// <summary>
        /// When true, Start marks the banner to show itself on the first load.
        /// </summary>
        [SerializeField] bool _autoShowWhenLoaded = true;
        /// <summary>
        /// When true, onLoaded handlers are dropped after one load, so each subscription fires
        /// once.
        /// </summary>
        [SerializeField] bool _autoClearOnLoadEventHandlers = true;

        CanvasGroup _canvasGroup;
        /// <summary>
        /// Keeps fetches from overlapping. It is set when FetchCoroutine starts and cleared when
        /// media is in place, when a download fails, or when the ad has neither video nor gif.
        /// </summary>
        bool _refreshing;
        bool _showWhenLoaded;
        CalraVoCrossPromo.GameAdEntry _adInfo;

        public bool Loaded { get; private set; }

        void Awake () {
            // If cross promo is unsupported, the banner is removed before any of its setup runs.
            if (!CalraVo.CrossPromo.IsSupported) {
                Destroy(gameObject);
                return;
            }

            _gifHolder.gameObject.SetActive(false);
            _videoPlayer.gameObject.SetActive(false);

            _canvasGroup = GetComponent<CanvasGroup>();

            // Starts invisible and unclickable; only Show makes it visible.
            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0.0f;
        }

        void OnEnable () {
            if (CalraVo.Premium.IsPremium) {
                Destroy(gameObject);
                return;
            }

            // The banner is in the service's shared set only while enabled, and OnDisable removes
            // it.
            CalraVoCrossPromo._activeBanners.Add(this);

            InternalEvents.onPremiumEnabled += OnPremiumEnabled;

            // Both loops are restarted on each enable because OnDisable stops all coroutines.
            StartCoroutine(DelayedRefreshCoroutine());
            StartCoroutine(PlayAnimations());

            // A video that was loaded before the banner was disabled is played again from its
            // cached file.
            if (Loaded && _adInfo.HasVideo) {
                _videoPlayer.Play(CacheManager.Path + _adInfo.video);
            }
        }

        void OnDisable () {
            // Reset here because StopAllCoroutines can cut a fetch off midway, and the guard would
            // otherwise stay set and block every later Fetch.
            _refreshing = false;

            CalraVoCrossPromo._activeBanners.Remove(this);
            InternalEvents.onPremiumEnabled -= OnPremiumEnabled;

            StopAllCoroutines();
        }

        void OnPremiumEnabled () {
            Destroy(gameObject);
        }

        IEnumerator PlayAnimations () {
            while (true) {
                // Every 3.5 scaled seconds, the play icon gets a half-second DOTween punch of 5
                // units sideways. This loop pauses while Time.timeScale is 0.
                yield return new WaitForSeconds(3.5f);

                _playButtonIcon.DOPunchAnchorPos(new Vector2(5f, 0), 0.5f, 10, 1, false);
            }
        }

        IEnumerator DelayedRefreshCoroutine () {
            while (true) {
                // The interval is read from settings on each pass, so a changed value applies to
                // the next wait.
                yield return new WaitForSecondsRealtime(CalraVo._instance._settings.crossPromoBannerRefreshRate);
                Fetch();
            }
        }

        void ClearAdHolders () {
            _gifHolder.Clear();
            _videoPlayer.Stop();

            _gifHolder.gameObject.SetActive(false);
            _videoPlayer.gameObject.SetActive(false);
        }

        /// <summary>
        /// When offline, Fetch queues itself with CalraVo and runs only when reachability next
        /// switches to a reachable state.
        /// </summary>
        void Fetch () {
            if (_refreshing) {
                return;
            }

            if (Application.internetReachability == NetworkReachability.NotReachable) {
                Debug.Log($"[{nameof(CalraVoCrossPromoBanner)}] No internet connection. Waiting...");

                CalraVo._instance.InvokeAfterInternetConnected(Fetch);
            } else {
                StartCoroutine(FetchCoroutine());
            }
        }

        IEnumerator FetchCoroutine () {
            if (_refreshing) {
                Debug.Log($"[{nameof(CalraVoCrossPromoBanner)}] Already refreshing");

                yield break;
            }

            _refreshing = true;

            // Loaded stays false during the fetch, so a Show call made now is deferred until the
            // new ad is ready.
            Loaded = false;

            // If no ad is returned, the banner destroys itself.
            CalraVoCrossPromo.GameAdEntry newAd = CalraVo.CrossPromo.GetRandomAd(true);
            if (newAd == null) {
                Destroy(gameObject);
                yield break;
            }

            _adInfo = newAd;

            // Video takes priority when an entry has both video and gif. Each is read from the
            // cache when present, and otherwise downloaded and cached first.
            if (_adInfo.HasVideo) {
                if (CacheManager.IsFileExist(_adInfo.video)) {
                    Debug.Log($"[{nameof(CalraVoCrossPromoBanner)}] Load video from cache: {_adInfo.video}");

                    ClearAdHolders();

                    _videoPlayer.gameObject.SetActive(true);

                    _refreshing = false;

                    _videoPlayer.Play(CacheManager.Path + _adInfo.video);

                    InternalOnLoaded();
                } else {
                    Debug.Log($"[{nameof(CalraVoCrossPromoBanner)}] Load video {_adInfo.video}");

                    StartCoroutine(
                        LoadAndCacheFile(
                            _adInfo.video,
                            () => {
                                ClearAdHolders();

                                _videoPlayer.gameObject.SetActive(true);

                                _refreshing = false;

                                _videoPlayer.Play(CacheManager.Path + _adInfo.video);

                                InternalOnLoaded();
                            },
                            () => {
                                _refreshing = false;
                            }
                        )
                    );
                }
            } else if (_adInfo.HasGif) {
                if (CacheManager.IsFileExist(_adInfo.gif)) {
                    Debug.Log($"[{nameof(CalraVoCrossPromoBanner)}] Load gif from cache: {_adInfo.gif}");

                    ClearAdHolders();

                    _gifHolder.gameObject.SetActive(true);

                    _refreshing = false;

                    // From the cache, the gif is fully decoded before InternalOnLoaded runs. In
                    // the download path below, the decode is started without waiting for it.
                    yield return StartCoroutine(_gifHolder.SetGifFromBytes(CacheManager.ReadFile(_adInfo.gif), true));

                    InternalOnLoaded();
                } else {
                    Debug.Log($"[{nameof(CalraVoCrossPromoBanner)}] Load gif {_adInfo.gif}"); 

                    StartCoroutine(
                        LoadAndCacheFile(
                            _adInfo.gif,
                            () => {
                                ClearAdHolders();

                                _gifHolder.gameObject.SetActive(true);

                                _refreshing = false;

                                StartCoroutine(_gifHolder.SetGifFromBytes(CacheManager.ReadFile(_adInfo.gif), true));

                                InternalOnLoaded();
                            },
                            () => {
                                _refreshing = false;
                            }
                        )
                    );
                }
            } else {
                _refreshing = false;
            }
        }

        /// <summary>
        /// Marks the ad as loaded, sets the name text and completes any deferred Show, all before
        /// raising onLoaded.
        /// </summary>
        void InternalOnLoaded () {
            Loaded = true;

            _name.alignment = TextAlignmentOptions.MidlineLeft;

            // The name is measured before it is assigned. Text that wraps to more than one line is
            // centred, and a single line stays left-aligned.
            var textInfo = _name.GetTextInfo(_adInfo.name);
            if (textInfo.lineCount > 1) {
                _name.alignment = TextAlignmentOptions.Center;
            } else {
                _name.alignment = TextAlignmentOptions.MidlineLeft;
            }
            
            _name.text = _adInfo.name;

            if (_showWhenLoaded) {
                _showWhenLoaded = false;

                Show();
            }

            onLoaded?.Invoke();

            if (_autoClearOnLoadEventHandlers) {
                onLoaded = null;
            }
        }

        /// <summary>
        /// Show may be called before any ad is loaded. In that case it only records the request,
        /// and InternalOnLoaded reveals the banner later.
        /// </summary>
        public void Show () {
            if (CalraVo.Premium.IsPremium) {
                Destroy(gameObject);
                return;
            }

            if (Loaded) {
                _canvasGroup.alpha = 1.0f;
                _canvasGroup.interactable = true;
            } else {
                _showWhenLoaded = true;
            }
        }

        public void Hide () {
            _showWhenLoaded = false;

            _canvasGroup.alpha = 0.0f;
            _canvasGroup.interactable = false;
        }

        IEnumerator Start () {
            // Checks each frame until the cross-promo service is initialized, then does the first
            // fetch. The timed refresh started in OnEnable first fires only after one full
            // interval.
            yield return new WaitUntil(() => CalraVo.CrossPromo.IsInitialized);

            if (_autoShowWhenLoaded) {
                _showWhenLoaded = true;
            }

            Fetch();
        }

        /// <summary>
        /// Downloads url with WWW, stores the bytes in the cache under the same url key, then calls
        /// onLoaded. An already cached file calls onLoaded at once, and a download error calls
        /// onFailed instead.
        /// </summary>
        IEnumerator LoadAndCacheFile (string url, System.Action onLoaded, System.Action onFailed) {
            if (CacheManager.IsFileExist(url)) {
                onLoaded();
                yield break;
            }

            using (WWW www = new WWW(url)) {
                yield return www;

                if (!string.IsNullOrEmpty(www.error)) {
                    Debug.LogError($"[{nameof(CalraVoCrossPromoBanner)}] File load error.\n" + www.error);

                    onFailed();
                    yield break;
                }

                CacheManager.WriteFile(url, www.bytes);

                onLoaded();
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClick () {
            // Clicks made before any ad was chosen do nothing. Otherwise the ad's url opens, its
            // name is reported, and a new ad is fetched.
            if (_adInfo != null) {
                Application.OpenURL(_adInfo.url);

                if (InternalEvents.onCrossPromoBannerClick != null) {
                    InternalEvents.onCrossPromoBannerClick(_adInfo.name);
                }

                Fetch();
            }
        }
    }
}

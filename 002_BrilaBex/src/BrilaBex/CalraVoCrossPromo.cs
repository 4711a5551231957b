using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrilaBex {
    /// <summary>
    /// Downloads the cross promo ad list once (from CalraVoSettings.crossPromoListUrl, waiting while
    /// offline) and hands out random ads: ones with a video or gif for banners, ones with a
    /// picture for the popup. Media names in the list are relative to the list's URL or absolute.
    /// </summary>
    public class CalraVoCrossPromo {
        [System.Serializable]
        public class GameAdEntry {
            public string name;
            public string url;
            public string video;
            public string gif;
            public string landscape;
            public string portrait;

            // Filled by the popup once a picture is loaded.
            [System.NonSerialized] public Texture2D landscapeTexture;
            [System.NonSerialized] public Texture2D portraitTexture;
            [System.NonSerialized] public Sprite landscapeSprite;
            [System.NonSerialized] public Sprite portraitSprite;

            public bool HasVideo { get { return !string.IsNullOrEmpty(video); } }
            public bool HasGif { get { return !string.IsNullOrEmpty(gif); } }
            public bool HasLandscapeTexture { get { return !string.IsNullOrEmpty(landscape); } }
            public bool HasPortraitTexture { get { return !string.IsNullOrEmpty(portrait); } }
            public bool LandscapeTextureLoaded { get { return landscapeTexture != null; } }
            public bool PortraitTextureLoaded { get { return portraitTexture != null; } }
        }

        /// <summary>
        /// The list's JSON: { "ads": [ GameAdEntry, ... ] }.
        /// </summary>
        [System.Serializable]
        class GameAdList {
            public List<GameAdEntry> ads = new List<GameAdEntry>();
        }

        internal static List<CalraVoCrossPromoBanner> _activeBanners = new List<CalraVoCrossPromoBanner>();

        List<GameAdEntry> _ads = new List<GameAdEntry>();

        public bool IsSupported { get { return true; } }

        /// <summary>
        /// True once the list was downloaded, or failed to, in which case there are no ads.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public IEnumerator Init () {
            string listUrl = CalraVo.Settings.crossPromoListUrl;

            if (string.IsNullOrEmpty(listUrl)) {
                Debug.Log($"[{nameof(CalraVoCrossPromo)}] No ad list url: no cross promo ads");
            } else {
                yield return new WaitUntil(() => Application.internetReachability != NetworkReachability.NotReachable);

                using (WWW www = new WWW(listUrl)) {
                    yield return www;

                    if (!string.IsNullOrEmpty(www.error)) {
                        Debug.LogError($"[{nameof(CalraVoCrossPromo)}] Ad list load error.\n" + www.error);
                    } else {
                        GameAdList list = JsonUtility.FromJson<GameAdList>(www.text);

                        foreach (GameAdEntry ad in list.ads) {
                            ad.video = ResolveUrl(listUrl, ad.video);
                            ad.gif = ResolveUrl(listUrl, ad.gif);
                            ad.landscape = ResolveUrl(listUrl, ad.landscape);
                            ad.portrait = ResolveUrl(listUrl, ad.portrait);

                            _ads.Add(ad);
                        }

                        Debug.Log($"[{nameof(CalraVoCrossPromo)}] {_ads.Count} ads loaded");
                    }
                }
            }

            IsInitialized = true;
        }

        static string ResolveUrl (string listUrl, string fileUrl) {
            if (string.IsNullOrEmpty(fileUrl)) {
                return fileUrl;
            }

            return new System.Uri(new System.Uri(listUrl), fileUrl).AbsoluteUri;
        }

        /// <summary>
        /// Banner ads need a video or a gif, popup ads a picture. Null when no ad fits.
        /// </summary>
        public GameAdEntry GetRandomAd (bool forBanner) {
            List<GameAdEntry> fitting = _ads.FindAll(ad => forBanner ? (ad.HasVideo || ad.HasGif) : (ad.HasLandscapeTexture || ad.HasPortraitTexture));

            if (fitting.Count == 0) {
                return null;
            }

            return fitting[Random.Range(0, fitting.Count)];
        }

        /// <summary>
        /// Shows the popup for a random ad with pictures. False when the user is premium, the
        /// list is not loaded yet or no ad has a picture; onClosed then is not called.
        /// </summary>
        public bool ShowPopup (System.Action onClosed = null) {
            if (CalraVo.Premium.IsPremium || !IsInitialized) {
                return false;
            }

            GameAdEntry ad = GetRandomAd(false);
            if (ad == null) {
                return false;
            }

            CalraVoCrossPromoPopup popup = GameObject.Instantiate(CalraVo._instance._crossPromoPopupPrefab).GetComponent<CalraVoCrossPromoPopup>();
            popup.Initialize(ad);
            popup.onClosed = onClosed;

            return true;
        }
    }
}

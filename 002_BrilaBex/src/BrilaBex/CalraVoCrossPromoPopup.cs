/*
 * Shows a full-screen cross-promotion image for one ad entry and closes on the close button or
 * after the image is clicked. Initialize must supply the entry before the first Update. Each
 * frame, Update loads the texture that fits the current orientation, falling back to the other
 * orientation's image when the entry has only one. Once either sprite exists, the popup animates
 * in once, and on every frame after that Resize picks the sprite for the orientation and fits it
 * inside the margins. Loaded textures and sprites are written onto the ad entry object itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace BrilaBex {
    public class CalraVoCrossPromoPopup : MonoBehaviour {
        public Image background;
        public Image closeButton;
        public Image adImage;
        public float marginLeft;
        public float marginRight;
        public float marginTop;
        public float marginBottom;

        public System.Action onClosed;

        /// <summary>
        /// Original URLs with a download in progress, so Update does not start a second load of the
        /// same image on every frame.
        /// </summary>
        HashSet<string> _loadingTextures = new HashSet<string>();

        CalraVoCrossPromo.GameAdEntry _adData;
        bool _shown;
        Canvas _canvas;

        void Awake () {
            _canvas = GetComponent<Canvas>();
            background.gameObject.SetActive(false);
            adImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Screen size in canvas units, the same units Resize uses for margins and sizes.
        /// </summary>
        float ScreenWidth { get { return (Screen.width / _canvas.scaleFactor); } }
        float ScreenHeight { get { return (Screen.height / _canvas.scaleFactor); } }

        internal void Initialize (CalraVoCrossPromo.GameAdEntry adEntry) {
            _adData = adEntry;
        }

        string FixUrl (string url) {
            if (url.IndexOf("://") == -1) {
                return "https://" + url;
            } else {
                return url;
            }
        }

        IEnumerator LoadTexture (CalraVoCrossPromo.GameAdEntry adEntry, AdTextureType textureType) {
            string originalUrl = textureType == AdTextureType.Landscape ? adEntry.landscape : adEntry.portrait;
            string fixedUrl = FixUrl(originalUrl);
            
            // The set is keyed by the original URL because Update checks it against the entry's
            // own fields.
            _loadingTextures.Add(originalUrl);
            
            WWW loader = new WWW(fixedUrl);
            yield return loader;
            
            _loadingTextures.Remove(originalUrl);
            
            // The URL has already left the set, so after an error Update starts the load again on
            // the next frame.
            if (!string.IsNullOrEmpty(loader.error)) {
                Debug.LogError($"[{nameof(CalraVoCrossPromo)}] " + loader.error);
                loader.Dispose();

                yield break;
            }

            bool setToLandscape = false;
            bool setToPortrait = false;

            Texture2D tex = null;
            Sprite sprite = null;
            // Each read of loader.texture makes a new texture, so it is read once and destroyed after the copy.
            Texture2D loaded = loader.texture;
            if (loaded != null) {
                tex = new Texture2D(loaded.width, loaded.height, loaded.format, false);
                loader.LoadImageIntoTexture(tex);
                Destroy(loaded);
            
                sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

                // One image fills both slots when the entry lacks the other orientation, so a
                // portrait-only ad is also used in landscape.
                if (textureType == AdTextureType.Landscape) {
                    setToLandscape = true;

                    if (!adEntry.HasPortraitTexture) {
                        setToPortrait = true;
                    }
                } else {
                    setToPortrait = true;

                    if (!adEntry.HasLandscapeTexture) {
                        setToLandscape = true;
                    }
                }
            }
            loader.Dispose();

            // Slots are assigned only after a successful decode. A null texture leaves them empty,
            // and Update tries again.
            if (setToLandscape) {
                adEntry.landscapeTexture = tex;
                adEntry.landscapeSprite = sprite;
            }

            if (setToPortrait) {
                adEntry.portraitTexture = tex;
                adEntry.portraitSprite = sprite;
            }
        }

        /// <summary>
        /// Runs once per popup because _shown is set here. It fades the background up to its own
        /// alpha, then spins, fades and scales the image in over 0.4 seconds.
        /// </summary>
        void AnimateShow () {
            background.gameObject.SetActive(true);
            adImage.gameObject.SetActive(true);

            _shown = true;

            StartCoroutine(SimpleTween.TweenAlpha(background, 0.0f, background.color.a, 0.2f, null));

            StartCoroutine(SimpleTween.TweenRotation(adImage.rectTransform, -90, 0, 0.4f, SimpleTween.EaseOutBack));
            StartCoroutine(SimpleTween.TweenAlpha(adImage, 0.0f, 1.0f, 0.4f, null));

            StartCoroutine(SimpleTween.TweenScale(adImage.rectTransform, 0.0f, 1, 0.2f, SimpleTween.EaseOutBack));
            StartCoroutine(SimpleTween.TweenScale(closeButton.rectTransform, 0.0f, 1, 0.4f, SimpleTween.EaseOutBack));
        }

        void Update () {
            // Width greater than height counts as landscape; a square screen counts as portrait.
            if (Screen.width > Screen.height) {
                if (!_adData.LandscapeTextureLoaded) {
                    if (_adData.HasLandscapeTexture) {
                        if (!_loadingTextures.Contains(_adData.landscape)) {
                            StartCoroutine(LoadTexture(_adData, AdTextureType.Landscape));
                        }
                    } else {
                        if (!_loadingTextures.Contains(_adData.portrait)) {
                            StartCoroutine(LoadTexture(_adData, AdTextureType.Portrait));
                        }
                    }
                }
            } else {
                if (!_adData.PortraitTextureLoaded) {
                    if (_adData.HasPortraitTexture) {
                        if (!_loadingTextures.Contains(_adData.portrait)) {
                            StartCoroutine(LoadTexture(_adData, AdTextureType.Portrait));
                        }
                    } else {
                        if (!_loadingTextures.Contains(_adData.landscape)) {
                            StartCoroutine(LoadTexture(_adData, AdTextureType.Landscape));
                        }
                    }
                }
            }

            // The popup stays hidden until a sprite exists. After that it resizes every frame,
            // following orientation and screen size changes.
            if (_adData.landscapeSprite || _adData.portraitSprite) {
                if (!_shown) {
                    AnimateShow();
                }

                Resize();
            }
        }

        void Resize () {
            if (Screen.width > Screen.height) {
                adImage.sprite = _adData.landscapeSprite != null ? _adData.landscapeSprite : _adData.portraitSprite;
            } else {
                adImage.sprite = _adData.portraitSprite != null ? _adData.portraitSprite : _adData.landscapeSprite;
            }

            if (adImage.sprite == null) {
                return;
            }

            // Fits the image inside the screen, minus twice the summed margins on each axis, and
            // keeps its aspect ratio. For example, a 1080x1920 canvas with every margin at 20
            // leaves 1000x1840, a ratio of about 0.54. A 1000x500 image has ratio 2, so it is fit
            // to width at 1000x500 and shifted on x by marginLeft minus marginRight, which is 0.
            float imageWidthToHeight = (float)adImage.sprite.texture.width / adImage.sprite.texture.height;

            float availableHeight = ScreenHeight - ((marginTop + marginBottom) * 2);
            float availableWidth = ScreenWidth - ((marginLeft + marginRight) * 2);

            float availableWidthToHeight = availableWidth / availableHeight;

            Vector2 newSize;
            Vector3 newPos = new Vector3();

            // An available area wider than the image means the height limits the size.
            if (availableWidthToHeight > imageWidthToHeight) {
                // fit to height
                newPos.y = marginBottom - marginTop;
                newSize = new Vector2(availableHeight * imageWidthToHeight, availableHeight);
            } else {
                // fit to width
                newPos.x = marginLeft - marginRight;
                newSize = new Vector2(availableWidth, availableWidth * adImage.sprite.texture.height / adImage.sprite.texture.width);
            }
            
            adImage.rectTransform.anchoredPosition = newPos;
            adImage.rectTransform.sizeDelta = newSize;
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnCloseClicked () {
            onClosed?.Invoke();
            Destroy(gameObject);
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnAdImageClicked () {
            // Opens the ad's url and reports its name, then closes through the same path as the
            // close button, so onClosed fires here too.
            Application.OpenURL(_adData.url);

            if (InternalEvents.onCrossPromoPopupClick != null) {
                InternalEvents.onCrossPromoPopupClick(_adData.name);
            }

            OnCloseClicked();
        }
    }
}

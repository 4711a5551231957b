/*
 * Draws a solid-coloured Image sized to the screen under a canvas and animates its alpha over
 * time. Create builds the object and its non-raycasting Image; Fade, or FadeIn and FadeOut,
 * records the start and end alpha and the duration and arms the fade; Update then interpolates
 * alpha each frame until time runs out, calls the callback and may destroy the object. The fade
 * methods return the fader, so a call can chain straight after Create.
 */
namespace Framework.UI
{
    using System;
    using System.Reflection;
    using UnityEngine;
    using UnityEngine.UI;

    [Obfuscation(ApplyToMembers = false)]
    public class FullScreenFader : MonoBehaviour
    {
        private Image _image;

        private bool _fading;

        private float _totalDuration;
        private float _remainingDuration;
        private float _fromAlpha;
        private float _toAlpha;
        private Action _onComplete;
        private bool _destroyWhenFinished;

        public static FullScreenFader Create(Color color, float alpha = 1, Canvas canvas = null)
        {
            GameObject go = new GameObject("FullScreenFader");
            FullScreenFader fader = go.AddComponent<FullScreenFader>();
            Image img = go.AddComponent<Image>();
            // With raycasting off, the overlay does not catch clicks or touches meant for the UI
            // beneath it.
            img.raycastTarget = false;

            if (canvas == null)
            {
                // A scene Canvas is needed when none is passed, since the next line parents to it.
                canvas = FindObjectOfType<Canvas>();
            }
            go.transform.SetParent(canvas.transform);

            fader._image = img;
            img.color = color;
            // Sized in screen pixels and centred on its anchors.
            img.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
            img.rectTransform.anchoredPosition = new Vector2();

            return fader;
        }

        public Color QuadColor
        {
            get { return _image.color; }
            // Update rewrites only the alpha, so a colour set here keeps its RGB during a fade.
            set { _image.color = value; }
        }

        /// <summary>
        /// Calling again restarts the timer and replaces the callback and destroy flag; a duration
        /// of zero or less jumps to toAlpha on the next Update.
        /// </summary>
        public FullScreenFader Fade(float duration, float fromAlpha, float toAlpha, bool destroyWhenFinished, Action onComplete)
        {
            _onComplete = onComplete;
            _destroyWhenFinished = destroyWhenFinished;

            // _remainingDuration counts down from duration to zero; e.g. 2s with 0.5s left gives
            // ratio 0.75.
            _remainingDuration = _totalDuration = duration;
            _fromAlpha = fromAlpha;
            _toAlpha = toAlpha;

            _fading = true;

            return this;
        }

        public FullScreenFader FadeIn(float duration, float toAlpha = 1.0f,
                                      bool destroyWhenFinished = true, Action onComplete = null)
        {
            // Always starts fully transparent.
            return Fade(duration, 0.0f, toAlpha, destroyWhenFinished, onComplete);
        }

        public FullScreenFader FadeOut(float duration, float toAlpha = 0.0f,
                                       bool destroyWhenFinished = true, Action onComplete = null)
        {
            // Always starts fully opaque.
            return Fade(duration, 1.0f, toAlpha, destroyWhenFinished, onComplete);
        }

        private void Update()
        {
            if (_fading)
            {
                _remainingDuration -= Time.smoothDeltaTime;
                if (_remainingDuration <= 0.0f)
                {
                    // Clamping makes the last frame's ratio exactly 1, so alpha lands on toAlpha.
                    _remainingDuration = 0.0f;
                    _fading = false;
                }

                // With ratio 0.75, fading 1 to 0 gives alpha 0.25.
                float ratio = _totalDuration > 0.0f ? 1.0f - (_remainingDuration / _totalDuration) : 1.0f;
                // Color is a struct, so it is copied, edited and assigned back.
                Color color = _image.color;
                color.a = Mathf.Lerp(_fromAlpha, _toAlpha, ratio);
                _image.color = color;

                // The callback runs after the final alpha is applied; the destroy flag is read
                // after it, so a callback that calls Fade sets it anew.
                if (!_fading)
                {
                    if (_onComplete != null)
                    {
                        _onComplete();
                    }

                    if (_destroyWhenFinished)
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }
    }
}

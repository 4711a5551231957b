/*
 * Coroutines animate a CanvasGroup's alpha, an Image's alpha, a RectTransform's uniform scale or
 * its z rotation from one value to another over a number of seconds, with optional easing. Each
 * sets the start value at once, then advances one frame per yield, shaping progress through the
 * ease delegate and an unclamped Lerp.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrilaBex
{
    class SimpleTween
    {

        public delegate float EaseDelegate (float value);

        /// <summary>
        /// Eases progress with overshoot: 0 maps to 0 and 1 to 1, but 0.8 gives about 1.046, so the
        /// tweened value briefly passes the target.
        /// </summary>
        public static float EaseOutBack(float ratio)
        {
            float s = 1.70158f;
            float x = ratio - 1.0f;
            return Mathf.Pow(x, 2.0f) * ((s + 1.0f) * x + s) + 1.0f;
        }

        public static IEnumerator TweenAlpha(CanvasGroup canvasGroup, float from, float to, float duration, EaseDelegate ease = null)
        {
            canvasGroup.alpha = from;
            var maxDuration = duration;
            // Each iteration waits a frame, then turns remaining time into progress v: with
            // duration 0.5 and a 0.1 s frame, v = 1 - 0.4/0.5 = 0.2. A duration of zero or less
            // skips the loop and jumps straight to the target.
            while (duration > 0.0f)
            {
                yield return null;
                duration -= Time.smoothDeltaTime;
                var v = 1.0f - duration / maxDuration;
                if (ease != null)
                {
                    v = ease(v);
                }
                canvasGroup.alpha = Lerp(from, to, v);
            }
            // The last iteration can push duration below zero and v above 1; this sets the exact
            // target before the next frame is drawn.
            canvasGroup.alpha = to;
        }

        public static IEnumerator TweenAlpha(Image image, float from, float to, float duration, EaseDelegate ease = null)
        {
            var color = image.color;
            color.a = from;
            image.color = color;
            var maxDuration = duration;
            while (duration > 0.0f)
            {
                yield return null;
                duration -= Time.smoothDeltaTime;
                var v = 1.0f - duration / maxDuration;
                if (ease != null)
                {
                    v = ease(v);
                }
                color.a = Lerp(from, to, v);
                image.color = color;
            }
            color.a = to;
            image.color = color;
        }

        public static IEnumerator TweenScale(RectTransform tr, float from, float to, float duration, EaseDelegate ease = null)
        {
            var scale = tr.localScale;
            // Only x and y are tweened; z keeps its current value.
            scale.x = scale.y = from;
            tr.localScale = scale;
            var maxDuration = duration;
            while (duration > 0.0f)
            {
                yield return null;
                duration -= Time.smoothDeltaTime;
                var v = 1.0f - duration / maxDuration;
                if (ease != null)
                {
                    v = ease(v);
                }
                scale.x = scale.y = Lerp(from, to, v);
                tr.localScale = scale;
            }
            scale.x = scale.y = to;
            tr.localScale = scale;
        }

        public static IEnumerator TweenRotation(RectTransform tr, float from, float to, float duration, EaseDelegate ease = null)
        {
            var rotation = tr.localEulerAngles;
            // Angles are in degrees about z; the x and y of the current rotation are kept.
            rotation.z = from;
            tr.localEulerAngles = rotation;
            var maxDuration = duration;
            while (duration > 0.0f)
            {
                yield return null;
                duration -= Time.smoothDeltaTime;
                var v = 1.0f - duration / maxDuration;
                if (ease != null)
                {
                    v = ease(v);
                }
                rotation.z = SimpleTween.Lerp(from, to, v);
                tr.localEulerAngles = rotation;
            }
            rotation.z = to;
            tr.localEulerAngles = rotation;
        }

        /// <summary>
        /// Unlike Mathf.Lerp, t is not clamped, so eased values outside 0..1 extrapolate past a and
        /// b.
        /// </summary>
        static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
    }
}

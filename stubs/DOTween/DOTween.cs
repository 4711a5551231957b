// Stand-in for the DOTween package (DG.Tweening): a small tween engine stepped each frame by a hidden MonoBehaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only six of DOTween's many eases exist in this stub, and any other Ease name will not
    /// compile.
    /// </summary>
    public enum Ease { Linear, InOutSine, OutQuad, OutCirc, OutBack, InBack }

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal bool hasTarget;
        internal float delay, duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal Action onComplete;
        internal bool started, ended;

        internal virtual bool TargetGone { get { return hasTarget && target == null; } }

        internal virtual void Startup() {}

        internal abstract void Evaluate(float time);

        // Moves the tween on by dt seconds (after its delay); true once it has ended.
        internal bool Step(float dt)
        {
            if (ended)
            {
                return true;
            }
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f)
                {
                    return false;
                }
                dt = -delay;
                delay = 0f;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed = Mathf.Min(elapsed + dt, duration);
            Evaluate(elapsed);
            if (elapsed < duration)
            {
                return false;
            }
            ended = true;
            onComplete?.Invoke();
            return true;
        }

        // Penner's equations as DOTween has them; OutQuad is DOTween's default ease.
        internal static float EaseValue(Ease ease, float time, float duration)
        {
            if (duration <= 0f)
            {
                return 1f;
            }
            const float s = 1.70158f;
            float t = time / duration;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.OutCirc: t -= 1f; return Mathf.Sqrt(1f - t * t);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                default: return -t * (t - 2f);
            }
        }
    }

    // Tweens a value held as a Vector3 (a float in x); axis 0 or 1 limits the tween to x or y.
    public class Tweener : Tween
    {
        readonly Func<Vector3> _get;
        readonly Action<Vector3> _set;
        readonly int _axis;
        Vector3 _start, _end;
        bool _from;
        Vector3[] _punch;

        internal Tweener(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, int axis = -1)
        {
            this.target = target;
            hasTarget = !ReferenceEquals(target, null);
            _get = get;
            _set = set;
            _end = end;
            _axis = axis;
            this.duration = duration;
            DOTween.Add(this);
        }

        // A punch: the value swings around its start through the given offsets, back to the start.
        internal Tweener(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3[] punch, float duration)
            : this(target, get, set, Vector3.zero, duration)
        {
            _punch = punch;
        }

        public Tweener From()
        {
            return From(false);
        }

        // The target jumps to the given value (or to its current value plus it) and tweens back.
        public Tweener From(bool isRelative)
        {
            Vector3 current = _get();
            _start = isRelative ? current + _end : _end;
            _end = current;
            _from = true;
            Apply(_start);
            return this;
        }

        internal override void Startup()
        {
            if (!_from)
            {
                _start = _get();
            }
        }

        internal override void Evaluate(float time)
        {
            if (_punch == null)
            {
                Apply(Vector3.LerpUnclamped(_start, _end, EaseValue(ease, time, duration)));
                return;
            }
            // Segment i lasts i + 1 parts of the duration, so the swings slow down as they shrink.
            int n = _punch.Length;
            float t = duration <= 0f ? n * (n + 1) / 2f : time / duration * (n * (n + 1) / 2f);
            int i = 0;
            while (i < n - 1 && t > i + 1)
            {
                t -= i + 1;
                i++;
            }
            Vector3 from = i == 0 ? Vector3.zero : _punch[i - 1];
            Apply(_start + Vector3.LerpUnclamped(from, _punch[i], EaseValue(ease, Mathf.Min(t, i + 1), i + 1)));
        }

        void Apply(Vector3 value)
        {
            if (_axis >= 0)
            {
                Vector3 current = _get();
                current[_axis] = value[_axis];
                value = current;
            }
            _set(value);
        }
    }

    // Tweens played one after another; a tween's delay is waited for before it starts.
    public class Sequence : Tween
    {
        readonly List<Tween> _tweens = new List<Tween>();
        readonly List<float> _starts = new List<float>();

        internal Sequence()
        {
            DOTween.Add(this);
        }

        /// <summary>
        /// Append is the only way to build a sequence in this stub, while DOTween also has Join,
        /// Insert, Prepend, AppendInterval and AppendCallback.
        /// </summary>
        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            float at = duration + t.delay;
            t.delay = 0f;
            _tweens.Add(t);
            _starts.Add(at);
            duration = at + t.duration;
            return this;
        }

        internal override bool TargetGone
        {
            get
            {
                foreach (Tween t in _tweens)
                {
                    if (!t.ended && t.TargetGone)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This stub ignores the sequence's own ease, and each child is stepped on plain elapsed
        /// time. In DOTween, an ease set on a sequence shapes its whole timeline as if it were a
        /// single tween.
        /// </summary>
        internal override void Evaluate(float time)
        {
            for (int i = 0; i < _tweens.Count; i++)
            {
                Tween t = _tweens[i];
                if (!t.ended && time >= _starts[i])
                {
                    t.Step(time - _starts[i] - t.elapsed);
                }
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static DOTweenRunner _runner;

        internal static void Add(Tween t)
        {
            if (_runner == null)
            {
                // A new runner means a new engine run (the host was reset): earlier tweens are gone with it.
                _tweens.Clear();
                GameObject go = new GameObject("[DOTween]");
                _runner = go.AddComponent<DOTweenRunner>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            _tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            _tweens.Remove(t);
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in _tweens.ToArray())
            {
                // Tweens with a destroyed target are dropped without completing, so their
                // OnComplete never runs.
                if (t.ended || t.TargetGone || t.Step(dt))
                {
                    t.ended = true;
                    _tweens.Remove(t);
                }
            }
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new Tweener(null, () => new Vector3(getter(), 0f, 0f), v => setter(v.x), new Vector3(endValue, 0f, 0f), duration);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        // With complete, each tween first jumps to its end and fires its OnComplete.
        public static int KillAll(bool complete)
        {
            Tween[] all = _tweens.ToArray();
            _tweens.Clear();
            foreach (Tween t in all)
            {
                if (complete && !t.TargetGone)
                {
                    t.Step(float.PositiveInfinity);
                }
                t.ended = true;
            }
            return all.Length;
        }
    }

    internal class DOTweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.position, v => target.position = v, new Vector3(endValue, 0f, 0f), duration, 0);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.position, v => target.position = v, new Vector3(0f, endValue, 0f), duration, 1);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, Vector3.one * endValue, duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, 0f, 0f), duration, 0);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, () => new Vector3(target.alpha, 0f, 0f), v => target.alpha = v.x, new Vector3(endValue, 0f, 0f), duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return new Tweener(target, () => new Vector3(target.color.a, 0f, 0f), v =>
            {
                Color c = target.color;
                c.a = v.x;
                target.color = c;
            }, new Vector3(endValue, 0f, 0f), duration);
        }

        // Swings vibrato times a second, each swing smaller (odd ones scaled by elasticity), ending where it began.
        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato, float elasticity, bool snapping)
        {
            // The snapping argument is ignored in this stub. DOTween rounds the tweened values to
            // whole numbers when it is true. With vibrato 10 and duration 0.5, n is 5, so the four
            // swings have factors 1, -0.8·elasticity, 0.6 and -0.4·elasticity, and the last offset
            // is zero.
            int n = Mathf.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[n];
            for (int i = 0; i < n - 1; i++)
            {
                offsets[i] = (Vector3)punch * ((1f - (float)i / n) * (i % 2 == 1 ? -Mathf.Clamp01(elasticity) : 1f));
            }
            return new Tweener(target, () => target.anchoredPosition, v => target.anchoredPosition = v, offsets, duration);
        }
    }
}

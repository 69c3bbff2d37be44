// Stands in for DOTween (DG.Tweening): DOTween.To/Sequence, Tween/Tweener/Sequence, Ease, the shortcut extensions the
// game calls. Tweens advance once per frame on UnityEngine.EngineLoop.Frame by Time.deltaTime, reach their end value at
// their duration and then run OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void DOSetter<T>(T pNewValue);

    /// <summary>
    /// Only these three eases exist here, far fewer than DOTween's Ease enum offers.
    /// </summary>
    public enum Ease { Linear, OutQuad, Flash }

    public abstract class Tween
    {
        internal object target;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal float elapsed;
        internal bool started, completed, killed;
        internal abstract float Duration();
        internal abstract void Startup();
        // Moves to local time t in [0, Duration()].
        internal abstract void Goto(float t);

        internal bool IsActive() => !killed && !completed;

        internal static float Evaluate(Ease ease, float t) => ease switch
        {
            Ease.OutQuad => 1f - (1f - t) * (1f - t),
            _ => t, // Linear; Flash: its flashes end on the end value, drawn here as a straight run
        };

        // Advances by dt; true once it reached its end (then OnComplete has run).
        internal bool Advance(float dt)
        {
            if (!started) { started = true; Startup(); }
            float d = Duration();
            elapsed = Math.Min(elapsed + dt, d);
            Goto(elapsed);
            if (elapsed < d) return false;
            completed = true;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween
    {
        readonly float _duration;
        readonly Func<Action<float>> _startup;
        Action<float> _apply;

        // startup runs when the tween first plays and returns how to set the eased progress 0..1.
        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target; _duration = duration; _startup = startup; ease = Ease.OutQuad;
        }

        internal override float Duration() => _duration;
        internal override void Startup() => _apply = _startup();
        internal override void Goto(float t) => _apply(Evaluate(ease, _duration > 0 ? t / _duration : 1f));
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween t)> _items = new List<(float, Tween)>();
        float _lastStart;

        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration()
        {
            float d = 0;
            foreach (var (at, t) in _items) d = Math.Max(d, at + t.Duration());
            return d;
        }

        internal void Add(float at, Tween t)
        {
            DOTween.Remove(t);
            _items.Add((at, t));
            _lastStart = at;
        }

        internal void Append(Tween t) => Add(Duration(), t);
        internal void Join(Tween t) => Add(_lastStart, t);

        internal override void Startup() { }

        internal override void Goto(float t)
        {
            float d = Duration();
            float time = d > 0 ? Evaluate(ease, t / d) * d : 0;
            foreach (var (at, item) in _items.ToArray())
            {
                if (item.completed || item.killed || (time < at && d > 0)) continue;
                item.Advance(Math.Min(time - at, item.Duration()) - item.elapsed);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _active = new List<Tween>();
        static int _frame;

        internal static T Add<T>(T t) where T : Tween
        {
            // EngineLoop.Reset drops the Frame handlers and rewinds the frame count: old tweens go with it.
            if (Time.frameCount < _frame) { _active.Clear(); _frame = Time.frameCount; }
            EngineLoop.Frame -= Update;
            EngineLoop.Frame += Update;
            _active.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => _active.Remove(t);

        static void Update()
        {
            _frame = Time.frameCount;
            foreach (Tween t in _active.ToArray())
            {
                if (t.killed || !_active.Contains(t)) continue;
                if (t.Advance(Time.deltaTime)) _active.Remove(t);
            }
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in _active.ToArray())
                if (ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Add(new Tweener(null, duration, () => p => setter(startValue + (endValue - startValue) * p)));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Append(t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Join(t); return s; }
    }

    public static class TweenExtensions
    {
        // Tweens play as soon as they are made.
        public static T Play<T>(this T t) where T : Tween => t;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed || t.completed) return;
            if (complete) { if (!t.started) { t.started = true; t.Startup(); } t.Advance(t.Duration()); }
            t.killed = true;
            DOTween.Remove(t);
        }

        public static YieldInstruction WaitForCompletion(this Tween t) => new WaitForTween(t);

        sealed class WaitForTween : YieldInstruction
        {
            readonly Tween _t;
            public WaitForTween(Tween t) { _t = t; }
            public override bool KeepWaiting => _t.IsActive();
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);

        /// <summary>
        /// snapping is ignored here; in DOTween, true rounds the tweened x to whole numbers.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.position.x;
                return p => { Vector3 v = target.position; v.x = from + (endValue - from) * p; target.position = v; };
            }));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return p => target.localScale = from + (endValue - from) * p;
            }));

        /// <summary>Moves to endValue in numJumps hops, each rising jumpPower above the straight line.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            // snapping is ignored here, and numJumps below 1 gives no hop at all, where DOTween
            // raises it to 1. Each hop is the parabola 4 × jumpPower × f × (1 − f), so with
            // jumpPower 2 the lift at mid-hop (f 0.5) is 4 × 2 × 0.5 × 0.5 = 2.
            var hop = new Tweener(target, duration, () =>
            {
                Vector3 from = target.position;
                return p =>
                {
                    float f = p * numJumps % 1f;
                    if (p >= 1f) f = 0;
                    target.position = from + (endValue - from) * p + Vector3.up * (4f * jumpPower * f * (1f - f));
                };
            }).SetEase(Ease.Linear);
            var s = DOTween.Sequence();
            s.target = target;
            s.Append(hop);
            return s;
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return p => { Color c = target.color; c.a = from + (endValue - from) * p; target.color = c; };
            }));
    }
}

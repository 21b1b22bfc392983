// Stand-in for DOTween (DG.Tweening; library not available here): tweens, sequences and eases that run on
// the engine stand-in's simulated clock (updated from UnityEngine.Host.Tick, once per frame after Update).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only these eleven eases exist in this stub; DOTween's Ease has many more, such as InQuad,
    /// InSine and the Elastic and Bounce families, none of which can be used here.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutSine, InCubic, OutCubic, InOutCubic, InExpo, OutExpo, InOutExpo, InBack, OutBack }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public struct Color2
    {
        public Color ca, cb;
        public Color2(Color ca, Color cb) { this.ca = ca; this.cb = cb; }
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal double elapsedDelay, position;
        internal int loops = 1, completedLoops;
        internal bool autoKill = true, active = true, isSequenced, started, playing = true;
        internal Ease ease;
        internal bool useCurve;
        internal AnimationCurve curve;
        internal TweenCallback onComplete;

        internal abstract double Duration { get; }
        internal abstract void Startup();
        internal abstract void Render(double t, bool withCallbacks);
        internal virtual void Rewind() { }

        internal float EaseValue(float f)
        {
            if (useCurve) return curve == null ? f : curve.Evaluate(f);
            return Eases.Evaluate(ease, f);
        }

        internal void Advance(double dt)
        {
            if (!active || !playing) return;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            if (!started) { started = true; Startup(); }
            position += dt;
            for (int guard = 0; active; guard++)
            {
                double d = Duration;
                if (position < d) { Render(position, true); return; }
                Render(d, true);
                if (!active) return;
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) { Finish(); return; }
                position -= d;
                Rewind();
                if (d <= 0 || guard > 10000) return;
            }
        }

        void Finish()
        {
            playing = false;
            TweenManager.Call(onComplete);
            if (autoKill) active = false;
        }

        /// <summary>
        /// Unlike DOTween, this stub has no Pause, Play or TogglePause, so playing turns false only
        /// when a tween finishes (or, inside a Sequence, when its part ends) and true again only on
        /// Restart or a Sequence rewind.
        /// </summary>
        public bool IsPlaying() => active && playing;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete();
            active = false;
        }

        public void Complete(bool withCallbacks = false)
        {
            if (!active || !playing || isSequenced || loops < 0) return;
            if (!started) { started = true; Startup(); }
            elapsedDelay = delay;
            position = Duration;
            completedLoops = loops;
            Render(Duration, withCallbacks);
            if (active) Finish();
        }

        internal void Restart(bool includeDelay, float changeDelayTo)
        {
            if (!active) return;
            if (changeDelayTo >= 0) delay = changeDelayTo;
            elapsedDelay = includeDelay ? 0 : delay;
            position = 0;
            completedLoops = 0;
            playing = true;
            Rewind();
            if (started && this is Tweener) Render(0, false);
        }
    }

    public class Tweener : Tween
    {
        readonly float duration;
        readonly Func<Action<float>> setup;
        Action<float> apply;
        internal Action rewind;

        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            ease = DOTween.defaultEaseType;
            TweenManager.Add(this);
        }

        internal override double Duration => duration;
        internal override void Startup() { apply = setup(); }
        internal override void Render(double t, bool withCallbacks)
        {
            float f = duration > 0 ? (float)Math.Min(1.0, t / duration) : 1f;
            apply?.Invoke(EaseValue(f));
        }
        internal override void Rewind() => rewind?.Invoke();
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public double at; public Tween tween; public TweenCallback callback; public bool done; }

        List<Item> items = new List<Item>();
        double length, lastInsert;
        bool sorted;

        internal Sequence() { ease = Ease.Linear; TweenManager.Add(this); }

        internal override double Duration => length;
        internal override void Startup() { }

        internal void AddTween(double at, Tween t)
        {
            if (t == null) return;
            t.isSequenced = true;
            if (t.loops < 0) t.loops = 1;
            items.Add(new Item { at = at, tween = t });
            sorted = false;
            lastInsert = at;
            length = Math.Max(length, at + t.delay + t.Duration * Math.Max(1, t.loops));
        }

        internal void AddCallback(TweenCallback cb)
        {
            items.Add(new Item { at = length, callback = cb });
            sorted = false;
            lastInsert = length;
        }

        internal void AddInterval(float interval)
        {
            lastInsert = length;
            length += interval;
        }

        internal double LastInsert => lastInsert;

        internal override void Render(double pos, bool withCallbacks)
        {
            if (!sorted) { items = items.OrderBy(i => i.at).ToList(); sorted = true; }
            double d = length;
            double p = pos;
            if (d > 0 && (useCurve || ease != Ease.Linear))
                p = Math.Max(0, Math.Min(d, EaseValue((float)(pos / d)) * d));
            foreach (var it in items)
            {
                if (!active) return;
                if (it.done || it.at > p + 1e-9) continue;
                if (it.callback != null)
                {
                    it.done = true;
                    if (withCallbacks) TweenManager.Call(it.callback);
                    continue;
                }
                Tween t = it.tween;
                double local = p - it.at - t.delay;
                if (local < -1e-9) continue;
                if (TweenManager.IsDead(t.target)) { it.done = true; continue; }
                try
                {
                    if (!t.started) { t.started = true; t.Startup(); }
                    double one = t.Duration, full = one * Math.Max(1, t.loops);
                    if (local >= full - 1e-9)
                    {
                        it.done = true;
                        t.Render(one, withCallbacks);
                        t.playing = false;
                        TweenManager.Call(t.onComplete);
                    }
                    else t.Render(one > 0 ? local % one : 0, withCallbacks);
                }
                catch (Exception e)
                {
                    it.done = true;
                    Host.Write("DOTween: a nested tween failed and was removed: " + e.Message);
                }
            }
        }

        internal override void Rewind()
        {
            foreach (var it in items)
            {
                it.done = false;
                if (it.tween != null) { it.tween.playing = true; it.tween.Rewind(); }
            }
        }
    }

    internal static class Eases
    {
        const float S = 1.70158f;
        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic:
                    {
                        float u = t * 2f;
                        if (u < 1f) return 0.5f * u * u * u;
                        u -= 2f;
                        return 0.5f * (u * u * u + 2f);
                    }
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 0.5f * (2f - (float)Math.Pow(2, -20 * t + 10));
                case Ease.InBack: return t * t * ((S + 1f) * t - S);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((S + 1f) * u + S) + 1f; }
                default: return t;
            }
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Host.Tick += Update;
            Host.Resetting += () => { tweens.Clear(); DOTween.defaultEaseType = Ease.OutQuad; };
        }

        internal static void Init() { }
        internal static void Add(Tween t) => tweens.Add(t);

        internal static bool IsDead(object target) => target is UnityEngine.Object o && o == null;

        internal static void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Host.Write("DOTween: error inside a tween callback: " + e); }
        }

        static void Update()
        {
            // Tweens made by callbacks during this pass are advanced in it too, so a tween and a
            // WaitForSeconds of the same length started together end in that order.
            double dt = Time.deltaTime;
            for (int i = 0; i < tweens.Count && i < 1000000; i++)
            {
                Tween t = tweens[i];
                if (!t.active || t.isSequenced) continue;
                if (IsDead(t.target)) { t.active = false; continue; }
                try { t.Advance(dt); }
                catch (Exception e)
                {
                    t.active = false;
                    Host.Write("DOTween: a tween failed and was killed: " + e.Message);
                }
            }
            tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        internal static IEnumerable<Tween> ByTarget(object target) =>
            tweens.Where(t => t.active && !t.isSequenced && ReferenceEquals(t.target, target)).ToList();
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;

        static DOTween() { TweenManager.Init(); }

        public static Sequence Sequence() => new Sequence();

        /// <summary>
        /// Only the Vector2 overload of DOTween.To exists in this stub; DOTween also has float,
        /// int, Vector3, Color and other overloads.
        /// </summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            new Tweener(null, duration, () => { Vector2 s = getter(); return k => setter(Vector2.LerpUnclamped(s, endValue, k)); });

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) =>
            TweenManager.ByTarget(targetOrId).Any(t => !alsoCheckIfIsPlaying || t.playing);

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.ByTarget(targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in TweenManager.ByTarget(targetOrId))
                if (t.IsPlaying() && t.loops >= 0) { t.Complete(withCallbacks); n++; }
            return n;
        }

        public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1)
        {
            int n = 0;
            foreach (var t in TweenManager.ByTarget(targetOrId)) { t.Restart(includeDelay, changeDelayTo); n++; }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.useCurve = false; return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; t.useCurve = true; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
        /// <summary>
        /// Loops always restart from the beginning here: this stub has no LoopType overload, while
        /// DOTween also offers Yoyo and Incremental looping.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetAutoKill<T>(this T t) where T : Tween { t.autoKill = true; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        /// <summary>
        /// Only Append, Join, AppendCallback and AppendInterval exist in this stub; DOTween's
        /// Sequence also has Insert, Prepend and their callback and interval forms.
        /// </summary>
        public static Sequence Append(this Sequence s, Tween t) { s.AddTween(s.Duration, t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.AddTween(s.LastInsert, t); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(callback); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.AddInterval(interval); return s; }
    }
}

// Stand-in for DOTween's shortcut extensions (DG.Tweening; library not available here): DOMove, DOScale,
// DOPath, DOFade, DOColor, DOValue... on the engine stand-in's components, plus control by target.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener V3(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) =>
            new Tweener(t, duration, () => { Vector3 s = get(); return k => set(Vector3.LerpUnclamped(s, end, k)); });

        /// <summary>
        /// snapping is ignored in this stub, here and in DOLocalMove, DOLocalMoveY and
        /// DOBlendableMoveBy, unlike DOTween, which rounds the tweened values to whole numbers when
        /// it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            V3(target, duration, () => target.position, v => target.position = v, endValue);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            V3(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () =>
            {
                float s = target.localPosition.y;
                return k => { Vector3 p = target.localPosition; p.y = s + (endValue - s) * k; target.localPosition = p; };
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            V3(target, duration, () => target.localScale, v => target.localScale = v, endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float s = target.localScale.x;
                return k => { Vector3 v = target.localScale; v.x = s + (endValue - s) * k; target.localScale = v; };
            });

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float s = target.localScale.y;
                return k => { Vector3 v = target.localScale; v.y = s + (endValue - s) * k; target.localScale = v; };
            });

        // Catmull-Rom (or straight) path from the start position through the waypoints, timed by segment length.
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            new Tweener(target, duration, () =>
            {
                // resolution and gizmoColor are ignored in this stub, unlike DOTween, which uses
                // resolution to sample curved paths and draws the path in the editor in
                // gizmoColor.
                var pts = new List<Vector3> { target.position };
                pts.AddRange(path);
                int n = pts.Count - 1;
                var cum = new float[n + 1];
                for (int i = 0; i < n; i++) cum[i + 1] = cum[i] + (pts[i + 1] - pts[i]).magnitude;
                return k =>
                {
                    k = Mathf.Clamp01(k);
                    if (n == 0) { target.position = pts[0]; return; }
                    float at = k * cum[n];
                    int seg = 0;
                    while (seg < n - 1 && at > cum[seg + 1]) seg++;
                    float len = cum[seg + 1] - cum[seg];
                    float u = len > 0 ? Mathf.Clamp01((at - cum[seg]) / len) : 1f;
                    if (k >= 1f) { seg = n - 1; u = 1f; }
                    Vector3 p1 = pts[seg], p2 = pts[seg + 1];
                    if (pathType == PathType.Linear) { target.position = Vector3.LerpUnclamped(p1, p2, u); return; }
                    Vector3 p0 = seg > 0 ? pts[seg - 1] : p1, p3 = seg + 2 <= n ? pts[seg + 2] : p2;
                    float u2 = u * u, u3 = u2 * u;
                    target.position = 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
                };
            });

        // Scale bounces toward the punch and back, decaying; elasticity scales the swing below the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new Tweener(target, duration, () =>
            {
                Vector3 s = target.localScale;
                return k =>
                {
                    float w = (float)Math.Sin(k * Math.Max(1, vibrato) * Math.PI) * (1f - k);
                    if (w < 0) w *= elasticity;
                    target.localScale = k >= 1f ? s : s + punch * w;
                };
            });

        // Scale wobbles around its start, fading out; ends back at the start.
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            new Tweener(target, duration, () =>
            {
                // randomness is ignored in this stub: the scale follows a fixed sine, pushing x up
                // while y goes down, where DOTween shakes in random directions.
                Vector3 s = target.localScale;
                return k =>
                {
                    float w = strength * (float)Math.Sin(k * Math.Max(1, vibrato) * 2 * Math.PI) * (fadeOut ? 1f - k : 1f);
                    target.localScale = k >= 1f ? s : new Vector3(s.x + w, s.y - w, s.z);
                };
            });

        // Adds its change to the world position, so several of these (and other moves) combine.
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            float last = 0f;
            var tw = new Tweener(target, duration, () => k => { target.position += byValue * (k - last); last = k; });
            tw.rewind = () => last = 0f;
            return tw;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float s = target.color.a;
                return k => { Color c = target.color; c.a = s + (endValue - s) * k; target.color = c; };
            });

        public static Tweener DOColor(this LineRenderer target, Color2 startValue, Color2 endValue, float duration) =>
            new Tweener(target, duration, () => k =>
            {
                target.startColor = Color.LerpUnclamped(startValue.ca, endValue.ca, k);
                target.endColor = Color.LerpUnclamped(startValue.cb, endValue.cb, k);
            });

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () =>
            {
                float s = target.value;
                return k => { float v = s + (endValue - s) * k; target.value = snapping ? Mathf.Round(v) : v; };
            });

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
        public static int DORestart(this Component target, bool includeDelay = true) => DOTween.Restart(target, includeDelay);
    }
}

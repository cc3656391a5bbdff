// Stand-in for the DOTween tween plug-in (DG.Tweening): sequences of fades that really advance with
// the frames. A sequence that finishes runs its callbacks, then is killed (its OnKill runs too);
// Kill on a running one runs OnKill only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool killed;
        internal TweenCallback onKill;
        internal Action<float> apply;
        internal Action start;
        bool begun;


        internal void Goto(float t)
        {
            if (!begun) { begun = true; start?.Invoke(); }
            float k = duration <= 0 ? 1f : Mathf.Clamp01(t / duration);
            apply?.Invoke(k);
        }

        internal virtual bool Advance(float dt)
        {
            elapsed += dt;
            Goto(elapsed);
            return elapsed >= duration;
        }

        /// <summary>
        /// The complete argument is ignored, so only OnKill runs. DOTween's Kill(true) first moves
        /// the tween to its end and fires OnComplete.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (killed) return;
            killed = true;
            DOTween.active.Remove(this);
            onKill?.Invoke();
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> inserted = new List<(float, Tween)>();
        readonly List<TweenCallback> callbacks = new List<TweenCallback>();

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.active.Remove(t);
            inserted.Add((atPosition, t));
            duration = Math.Max(duration, atPosition + t.duration);
            return this;
        }
        /// <summary>
        /// All callbacks run when the whole sequence ends. DOTween fires each one at the sequence's
        /// length when it was appended, so a callback appended before a later Insert fires earlier
        /// there.
        /// </summary>
        public Sequence AppendCallback(TweenCallback callback) { callbacks.Add(callback); return this; }
        public Sequence OnKill(TweenCallback callback) { onKill = callback; return this; }

        internal override bool Advance(float dt)
        {
            elapsed += dt;
            foreach (var (at, t) in inserted)
                if (elapsed >= at) t.Goto(elapsed - at);
            if (elapsed < duration) return false;
            foreach (var c in callbacks) c();
            return true;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        public static Sequence Sequence() { var s = new Sequence(); active.Add(s); return s; }
        internal static Tween To(float duration, Action start, Action<float> apply)
        {
            var t = new Tween { duration = duration, start = start, apply = apply };
            active.Add(t);
            return t;
        }

        /// <summary>Called by the engine once a frame.</summary>
        internal static void Tick(float dt)
        {
            foreach (var t in active.ToList())
            {
                if (t.killed) continue;
                if (t.Advance(dt)) t.Kill();
            }
        }
        public static void KillAll() { foreach (var t in active.ToList()) t.killed = true; active.Clear(); }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0;
            return DOTween.To(duration, () => from = target.alpha, k => { if (target) target.alpha = from + (endValue - from) * k; });
        }
    }
}

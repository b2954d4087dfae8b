// Stand-in for DOTween (Demigiant, namespace DG.Tweening): the tween base classes, their settings
// (SetEase, SetDelay, SetAutoKill, OnComplete, Play) and the easing curves the game uses.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        OutQuint,
        OutBack,
        OutBounce,
    }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// A tween runs on the frame loop (DOTweenRunner): it waits its delay, reads its start value,
    /// applies the eased value each frame and, at the end, sets the end value, is killed unless
    /// SetAutoKill(false) keeps it, and calls OnComplete.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;
        internal bool killed;
        internal bool autoKill = true;
        internal bool completed;
        internal bool started;
        float elapsed;

        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            if (complete && !completed)
            {
                Finish();
            }
            killed = true;
            DOTweenRunner.Remove(this);
        }

        public bool IsComplete()
        {
            return completed;
        }

        /// <summary>
        /// Plays again from the start values read when the tween first started.
        /// </summary>
        public void Restart(bool includeDelay = true)
        {
            if (killed)
            {
                return;
            }
            completed = false;
            elapsed = includeDelay ? 0 : delay;
            if (started)
            {
                Apply(0);
            }
            DOTweenRunner.Add(this);
        }

        public CustomYieldInstruction WaitForCompletion()
        {
            return new WaitForTweenCompletion(this);
        }

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            float position = elapsed - delay;
            if (position >= duration)
            {
                Finish();
                return;
            }
            Apply(Evaluate(ease, position / duration));
        }

        void Finish()
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            Apply(1);
            completed = true;
            killed = autoKill;
            DOTweenRunner.Remove(this);
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>Reads the start value.</summary>
        internal abstract void Startup();

        /// <summary>Sets the value for the eased progress (0 = start, 1 = end).</summary>
        internal abstract void Apply(float easedProgress);

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuint:
                    return 1 - (float)Math.Pow(1 - t, 5);
                case Ease.OutBack:
                    {
                        const float s = 1.70158f;
                        float u = t - 1;
                        return u * u * ((s + 1) * u + s) + 1;
                    }
                case Ease.OutBounce:
                    if (t < 1 / 2.75f)
                    {
                        return 7.5625f * t * t;
                    }
                    if (t < 2 / 2.75f)
                    {
                        t -= 1.5f / 2.75f;
                        return 7.5625f * t * t + 0.75f;
                    }
                    if (t < 2.5f / 2.75f)
                    {
                        t -= 2.25f / 2.75f;
                        return 7.5625f * t * t + 0.9375f;
                    }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default:
                    // Unset takes DOTween's default ease, OutQuad.
                    return -t * (t - 2);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>
    /// Tweens a value from the getter's value at start to endValue with the given interpolation.
    /// </summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T> endFromStart;
        readonly Func<T, T, float, T> lerp;
        T startValue;
        T endValue;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, Func<T, T> endFromStart, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endFromStart = endFromStart;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            startValue = getter();
            endValue = endFromStart(startValue);
        }

        internal override void Apply(float easedProgress)
        {
            setter(easedProgress >= 1 ? endValue : lerp(startValue, endValue, easedProgress));
        }
    }

    /// <summary>
    /// Punch and shake tweens: an offset from the start value that dies away and ends at the start
    /// value.
    /// </summary>
    internal sealed class OffsetTweener : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Func<float, Vector3> offset;
        Vector3 startValue;

        internal OffsetTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Func<float, Vector3> offset)
        {
            this.getter = getter;
            this.setter = setter;
            this.offset = offset;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float easedProgress)
        {
            setter(easedProgress >= 1 ? startValue : startValue + offset(easedProgress));
        }
    }

    sealed class WaitForTweenCompletion : CustomYieldInstruction
    {
        readonly Tween tween;

        internal WaitForTweenCompletion(Tween tween)
        {
            this.tween = tween;
        }

        public override bool keepWaiting
        {
            get { return !tween.killed && !tween.completed; }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Tweens play as soon as they are made, so this only returns the tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }
}

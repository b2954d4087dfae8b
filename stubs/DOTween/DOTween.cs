// Stand-in for DOTween (Demigiant, namespace DG.Tweening): the static DOTween entry points
// (To, ToAlpha, Punch, Shake, Kill) and the runner that drives all tweens from the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// Kept as set; the runner steps every tween by the frame's deltaTime.
        /// </summary>
        public static bool defaultTimeScaleIndependent;

        static readonly System.Random random = new System.Random();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Start(new ValueTweener<float>(getter, setter, s => endValue, (a, b, t) => a + (b - a) * t), duration, null);
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return Start(new ValueTweener<long>(getter, setter, s => endValue, (a, b, t) => a + (long)Math.Round((b - a) * (double)t)), duration, null);
        }

        /// <summary>
        /// A virtual tween: calls setter with values from startValue to endValue.
        /// </summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return To(() => startValue, setter, endValue, duration);
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return ToAlpha(getter, setter, endValue, duration, null);
        }

        internal static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration, object target)
        {
            return Start(new ValueTweener<Color>(getter, setter,
                s => new Color(s.r, s.g, s.b, endValue),
                (a, b, t) => new Color(a.r, a.g, a.b, a.a + (b.a - a.a) * t)), duration, target);
        }

        /// <summary>
        /// Swings from the start value towards direction and back, vibrato times, each swing
        /// smaller than the last; swings back past the start are scaled by elasticity (0..1).
        /// Ends on the start value.
        /// </summary>
        public static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Punch(getter, setter, direction, duration, vibrato, elasticity, null);
        }

        internal static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato, float elasticity, object target)
        {
            int swings = Math.Max(1, vibrato);
            float back = Mathf.Clamp(elasticity, 0, 1);
            return Start(new OffsetTweener(getter, setter, t =>
            {
                float wave = (float)Math.Sin(t * swings * Math.PI);
                if (wave < 0)
                {
                    wave *= back;
                }
                return direction * (wave * (1 - t));
            }), duration, target);
        }

        /// <summary>
        /// Moves the value by random offsets within strength around the start value, new ones
        /// vibrato times a second; with fadeOut the offsets shrink to nothing by the end. Ends on
        /// the start value.
        /// </summary>
        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return Shake(getter, setter, duration, strength, vibrato, randomness, fadeOut, null);
        }

        internal static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut, object target)
        {
            int shakes = Math.Max(1, (int)Math.Ceiling(vibrato * duration));
            int lastShake = -1;
            Vector3 current = Vector3.zero;
            return Start(new OffsetTweener(getter, setter, t =>
            {
                int shake = (int)(t * shakes);
                if (shake != lastShake)
                {
                    lastShake = shake;
                    current = new Vector3(strength.x * RandomSigned(), strength.y * RandomSigned(), strength.z * RandomSigned());
                }
                return fadeOut ? current * (1 - t) : current;
            }), duration, target);
        }

        /// <summary>
        /// Kills every running tween whose target is the given object; returns how many.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in DOTweenRunner.Active())
            {
                if (tween.target != null && tween.target.Equals(targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static T Start<T>(T tween, float duration, object target) where T : Tween
        {
            tween.duration = duration;
            tween.target = target;
            DOTweenRunner.Add(tween);
            return tween;
        }

        static float RandomSigned()
        {
            lock (random)
            {
                return (float)(random.NextDouble() * 2 - 1);
            }
        }
    }

    /// <summary>
    /// Hidden object whose Update steps every running tween. Made on the first tween, and made
    /// again (with no tweens) if it was destroyed.
    /// </summary>
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        static DOTweenRunner instance;
        static readonly List<Tween> active = new List<Tween>();

        internal static void Add(Tween tween)
        {
            if (instance == null)
            {
                // Tweens of a runner that was destroyed stopped with it.
                active.Clear();
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DOTweenRunner>();
            }
            if (!active.Contains(tween))
            {
                active.Add(tween);
            }
        }

        internal static void Remove(Tween tween)
        {
            active.Remove(tween);
        }

        internal static Tween[] Active()
        {
            return active.ToArray();
        }

        void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in active.ToArray())
            {
                if (tween.killed || tween.completed || !active.Contains(tween))
                {
                    continue;
                }
                // A tween on an object that has been destroyed is dropped, as is one whose getter
                // or setter throws (DOTween's safe mode).
                UnityEngine.Object unityTarget = tween.target as UnityEngine.Object;
                if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
                {
                    tween.Kill();
                    continue;
                }
                try
                {
                    tween.Step(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: tween killed after an error: " + e.Message);
                    tween.Kill();
                }
            }
        }
    }
}

// Stand-in for DOTween (Demigiant, namespace DG.Tweening): the shortcut extension methods on
// engine objects (DOScale, DOLocalMove, DOLocalMoveY, DOPunchScale, DOShakeScale, DOFade).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Start(new ValueTweener<Vector3>(() => target.localScale, x => target.localScale = x,
                s => endValue, (a, b, t) => a + (b - a) * t), duration, target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored in this stub; in DOTween, snapping true rounds the
            // moved values to whole numbers.
            return DOTween.Start(new ValueTweener<Vector3>(() => target.localPosition, x => target.localPosition = x,
                s => endValue, (a, b, t) => a + (b - a) * t), duration, target);
        }

        /// <summary>
        /// Moves only the local y; x and z stay as they are at each frame.
        /// </summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here as well.
            return DOTween.Start(new ValueTweener<float>(() => target.localPosition.y, y =>
            {
                Vector3 position = target.localPosition;
                position.y = y;
                target.localPosition = position;
            }, s => endValue, (a, b, t) => a + (b - a) * t), duration, target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity, target);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return DOTween.Shake(() => target.localScale, x => target.localScale = x, duration,
                new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration, target);
        }
    }
}

// Replacement for DOTween (DG.Tweening), not the library itself: DOTween.To for a rotation by euler angles
// and the Transform and Material shortcuts the scripts call.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>WorldAxisAdd: start turned by Euler(endValue * eased) in world space; Fast: towards Euler(endValue).</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration) =>
            new TweenerCore<Quaternion, Vector3, QuaternionOptions>(null, getter, setter, endValue, duration,
                (start, end, options, t) => options.rotateMode == RotateMode.WorldAxisAdd
                    ? Quaternion.Euler(end * t) * start
                    : Quaternion.SlerpUnclamped(start, Quaternion.Euler(end), t));
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOMove also takes a snapping flag. This one has none, so positions are never
        /// rounded to whole values.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Make(target, () => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            Make(target, () => target.rotation, q => target.rotation = q, endValue, duration, Quaternion.SlerpUnclamped);

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            Make(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, Quaternion.SlerpUnclamped);

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            Make(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);

        /// <summary>Kills the tweens whose target is this transform; returns how many.</summary>
        public static int DOKill(this Transform target)
        {
            int killed = 0;
            // Only tweens whose target is this transform are matched. Unlike DOTween's DOKill,
            // there is no complete argument, so each tween stops where it stands and never jumps
            // to its end value first.
            foreach (var t in TweenDriver.Tweens.ToArray())
                if (t.active && t.target == (object)target)
                {
                    t.Kill();
                    killed++;
                }
            return killed;
        }

        private static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) =>
            new TweenerCore<T, T, NoOptions>(target, getter, setter, endValue, duration, (a, b, options, t) => lerp(a, b, t));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct QuaternionOptions
    {
        public RotateMode rotateMode;
    }

    internal struct NoOptions { }
}

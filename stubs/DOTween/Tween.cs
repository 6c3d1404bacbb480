// Replacement for DOTween (DG.Tweening), not the library itself: tweens, eases and the hidden object whose
// Update runs them on the engine's frames. Only what the scripts call.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>Unset, an unset field's value, means the default ease, OutQuad.</summary>
    public enum Ease { Unset, Linear, InOutSine, OutQuad, InOutQuad, OutCubic }

    /// <summary>Fast turns towards the end rotation; WorldAxisAdd adds the end value's euler angles in world space.</summary>
    public enum RotateMode { Fast, WorldAxisAdd }

    /// <summary>Takes its start value when it first runs, in the next engine update; on finishing it calls
    /// onComplete and is then killed.</summary>
    public abstract class Tween
    {
        public TweenCallback onComplete, onKill;
        public bool active { get; internal set; } = true;
        internal object target;
        internal float duration, elapsed;
        internal Ease ease;
        private bool started;

        internal abstract void Begin();
        internal abstract void Apply(float eased);

        internal void Step(float deltaTime)
        {
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed += deltaTime;
            float p = duration > 0 ? Math.Min(elapsed / duration, 1f) : 1f;
            Apply(Eased(p));
            if (p < 1) return;
            onComplete?.Invoke();
            this.Kill();
        }

        private float Eased(float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InOutSine: return (float)(1 - Math.Cos(Math.PI * p)) / 2;
                case Ease.InOutQuad: return p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p);
                case Ease.OutCubic: return 1 - (1 - p) * (1 - p) * (1 - p);
                default: return 1 - (1 - p) * (1 - p);
            }
        }
    }

    public abstract class Tweener : Tween { }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;

        /// <summary>Calls onKill once; a killed tween is inactive and is dropped.</summary>
        public static void Kill(this Tween t)
        {
            if (!t.active) return;
            t.active = false;
            t.onKill?.Invoke();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public TPlugOptions plugOptions;
        private readonly DOGetter<T1> getter;
        private readonly DOSetter<T1> setter;
        private readonly T2 endValue;
        private readonly Func<T1, T2, TPlugOptions, float, T1> lerp;
        private T1 startValue;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, TPlugOptions, float, T1> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            TweenDriver.Tweens.Add(this);
        }

        internal override void Begin() => startValue = getter();
        internal override void Apply(float eased) => setter(lerp(startValue, endValue, plugOptions, eased));
    }

    /// <summary>Runs the tweens from its Update. Player.Reset destroys it with everything else; the next use
    /// makes a new one and drops the old tweens.</summary>
    internal class TweenDriver : MonoBehaviour
    {
        private static TweenDriver instance;
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static List<Tween> Tweens
        {
            get
            {
                if (instance == null)
                {
                    tweens.Clear();
                    instance = new GameObject("[DOTween]").AddComponent<TweenDriver>();
                }
                return tweens;
            }
        }

        private void Update()
        {
            foreach (var t in tweens.ToArray())
                if (t.active) t.Step(Time.deltaTime);
            tweens.RemoveAll(t => !t.active);
        }
    }
}

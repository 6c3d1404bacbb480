using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    public static class CustomDOTweenExtensions
    {
        [Serializable]
        private class RevolveMotion
        {
            /// <summary>
            /// Holds tween state captured by the closures so the getter sees the last value the
            /// setter wrote.
            /// </summary>
            public Quaternion currentRotation;
            public Vector3 startPosition;
            public Vector3 startDelta;
        }

        /// <summary>
        /// Rotates the target to endEulerAngles while orbiting its position around the pivot; with
        /// no pivot, it rotates in place.
        /// </summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORevolve(
            Transform target,
            Transform pivot,
            Vector3 endEulerAngles,
            float duration,
            RotateMode rotateMode)
        {
            RevolveMotion revolve = new RevolveMotion();
            revolve.currentRotation = target.rotation;

            if (pivot != null)
            {
                Vector3 originPosition = pivot.position;
                revolve.startPosition = originPosition;
                // Offset fixed at start, in the target's start rotation; each step rotates this
                // original offset, so the radius stays constant.
                revolve.startDelta = Quaternion.Inverse(target.rotation) * (target.position - originPosition);
            }
            else
            {
                revolve.startPosition = target.position;
                revolve.startDelta = Vector3.zero;
            }

            var tween =
                DOTween.To(
                    getter: () =>
                    {
                        return revolve.currentRotation;
                    },
                    setter: rotation =>
                    {
                        revolve.currentRotation = rotation;
                        // The whole rotation is applied to the start offset, which is kept in the
                        // start rotation, so the orbit starts where the target is.
                        target.position = revolve.startPosition + rotation * revolve.startDelta;
                        target.rotation = rotation;
                    },
                    endValue: endEulerAngles,
                    duration: duration);

            // Lets callers choose, for example, WorldAxisAdd to spin by a relative 360 degrees.
            tween.plugOptions.rotateMode = rotateMode;
            return tween;
        }
    }
}

/*
 * Animates a watch model between a "Closed" and an "Open" state. On a view change it snaps the
 * linked hand controller back to its start pose, then tweens the target to the view's pose and the
 * shadow to the matching size. On a state change it rotates each band part. Awake records the
 * parts' starting local rotations, and "Closed" later tweens back to them, so Awake must run
 * before any state is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    [SelectionBase]
    public class AnimateWatchBand : ViewStateHandler
    {
        [Space(20)]
        [Min(0)]
        [SerializeField]
        private float duration = 0.8f;
        [SerializeField]
        private Transform target;
        [SerializeField]
        private Transform[] parts = new Transform[0];
        [FormerlySerializedAs("leapScale")]
        [SerializeField]
        private HandController handController;
        [SerializeField]
        private Ease ease;

        [Header("Shadow Fix")]
        [SerializeField]
        private Transform shadowObj;
        [SerializeField]
        private Transform shadowOpen;
        [SerializeField]
        private Transform shadowClosed;

        /// <summary>
        /// One entry per part, in the same order as parts, filled in Awake.
        /// </summary>
        private Quaternion[] originalRotations;

        public override int StateCount => 2;

        public override IEnumerable<string> SupportedStates
        {
            get
            {
                yield return "Closed";
                yield return "Open";
            }
        }

        public override Func<Transform, ViewableGameObject.ViewData, bool> CustomSetViewCallback => CustomSetView;

        private void Awake()
        {
            originalRotations = new Quaternion[parts.Length];
            for (int i = 0; i < originalRotations.Length; i++)
            {
                originalRotations[i] = parts[i].localRotation;
            }
        }

        /// <summary>
        /// Every earlier tween on the target is killed first so the new move, rotate and scale
        /// tweens don't fight older ones. All three share duration and ease, so they end together.
        /// The shadow takes the open scale only for the state name "Open"; any other name gets the
        /// closed scale.
        /// </summary>
        private bool CustomSetView(Transform camera, ViewableGameObject.ViewData view)
        {
            handController.RegisterInteraction(true);

            target.DOKill();
            target.DOMove(view.objectPosition.position, duration).SetEase(ease);
            target.DORotateQuaternion(view.objectPosition.rotation, duration).SetEase(ease);
            target.DOScale(view.objectPosition.localScale, duration).SetEase(ease);

            shadowObj.DOScale(view.stateName == "Open" ? shadowOpen.localScale : shadowClosed.localScale, duration).SetEase(ease);

            return true;
        }

        public override void OnSetState(string name)
        {
            switch (name)
            {
                case "Open":
                    // "Open" turns the first part to a fixed local pose and sets every other part
                    // to identity local rotation. It reads parts[0], so it expects at least one
                    // part.
                    parts[0].DOLocalRotateQuaternion(Quaternion.Euler(0, -90, 180), duration).SetEase(ease);
                    for (int i = 1; i < parts.Length; i++)
                    {
                        parts[i].DOLocalRotateQuaternion(Quaternion.identity, duration).SetEase(ease);
                    }
                    break;
                case "Closed":
                    for (int i = 0; i < parts.Length; i++)
                    {
                        // Each part goes back to the local rotation it had when Awake ran.
                        parts[i].DOLocalRotateQuaternion(originalRotations[i], duration).SetEase(ease);
                    }
                    break;
                default:
                    throw new NotSupportedException($"Unsupported state: {name}.");
            }
        }
    }
}

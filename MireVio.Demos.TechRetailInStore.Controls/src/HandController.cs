/*
 * Moves a target transform from two tracked palms. While a palm touches this object's trigger, its
 * motion spins the target with decaying momentum. While both palms are active, their spacing
 * scales the target about a pivot near the camera and their direction turns it. When hands leave,
 * the target eases back to the pose captured in Awake. After four seconds with no active hand, an
 * idle loop resets the target, revolves it and then visits each pivot pose. The flags isResetting,
 * canRotate and IsIdle are shared between Update, FixedUpdate, the tween callbacks and the idle
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    public class HandController : MonoBehaviour
    {
        [Space(20)]
        [SerializeField]
        private bool enableRotation = true;
        [SerializeField]
        private bool enableScale = true;
        [SerializeField]
        private bool resetAfterInteraction = true;
        [Tooltip("Defines the transform that will be controlled by this script.")]
        [SerializeField]
        private Transform target;
        [Tooltip("The left hand's transform.")]
        [SerializeField]
        private Transform palmL;
        [Tooltip("The right hand's transform.")]
        [SerializeField]
        private Transform palmR;

        [Header("Idle Controls")]
        [Space(20)]
        [SerializeField]
        private float idleDelay = 5;
        [SerializeField]
        private float resetTime = 0.5f;
        [SerializeField]
        private bool slowRotate = true;
        [SerializeField]
        private float animDuration = 1f;
        [SerializeField]
        private float slowAnimDuration = 2f;
        [SerializeField]
        private Transform[] animPivots = new Transform[0];
        /// <summary>
        /// Point the idle revolve orbits; when null the target turns in place.
        /// </summary>
        [SerializeField]
        private Transform revolvePivot;

        [Header("Rotation Controls")]
        [Space(20)]
        [FormerlySerializedAs("rotSpeed")]
        [SerializeField]
        private float angularSpeed = 400;
        /// <summary>
        /// Share of the momentum kept after each fixed step; values below 1 make a spin die out.
        /// </summary>
        [FormerlySerializedAs("rotDrag")]
        [SerializeField]
        private float angularDrag = 0.8f;
        /// <summary>
        /// Limit on each momentum component, in hand-motion units, before angularSpeed is applied.
        /// </summary>
        [SerializeField]
        private float maxSpeed = 5;
        [SerializeField]
        private bool doXRotation = true;
        [SerializeField]
        private bool doYRotation = true;
        [SerializeField]
        private Space rotationSpace;
        [SerializeField]
        private bool tryRotateAroundCenter;

        [Header("Scaling Controls")]
        [Space(20)]
        [FormerlySerializedAs("zoomY")]
        [SerializeField]
        private float yOffset;
        /// <summary>
        /// x and y are the palm-distance range, z and w the scale range it maps onto; the result is
        /// clamped to z–w.
        /// </summary>
        [SerializeField]
        private Vector4 minMaxRangeToMinMaxScale;
        [SerializeField]
        private Vector3 scaleRotOffset;

        [Header("Easing Functions")]
        [Space(20)]
        [SerializeField]
        private Ease resetEase;
        [SerializeField]
        private Ease animEase;
        [SerializeField]
        private Ease bounceEase;
        [SerializeField]
        private Ease rotateEase;

        /// <summary>
        /// Which palms are active, read from their GameObjects; updated in Update and read in
        /// FixedUpdate.
        /// </summary>
        private HandFlags activeHands;
        private Vector3 initialPos;
        private Quaternion initialRotation;
        private Vector3 initialScale;
        private bool isResetting;
        /// <summary>
        /// World point the target scales toward or away from. It is set from the camera when both
        /// hands come in, and its y is replaced by yOffset.
        /// </summary>
        private Vector3 scalePivot;
        private bool isIdle;
        /// <summary>
        /// Cleared while a reset runs or both hands are active, which stops rotation from hand
        /// motion.
        /// </summary>
        private bool canRotate = true;
        private Coroutine idleCoroutine;
        /// <summary>
        /// Tweens not tied to target, which target.DOKill can't reach, so they are killed through
        /// this list.
        /// </summary>
        private List<Tween> customIdleTweens = new List<Tween>();

        /// <summary>
        /// Rotation momentum in Euler form, built from hand motion and decayed by angularDrag each
        /// fixed step.
        /// </summary>
        private Vector3 additiveRotation;
        private Vector3 handDeltaL;
        private Vector3 handDeltaR;
        private Vector3 previousHandPosL;
        private Vector3 previousHandPosR;
        /// <summary>
        /// Set while a tagged hand collider stays in this object's trigger; only a touching hand
        /// adds spin.
        /// </summary>
        private bool isCollidingL;
        private bool isCollidingR;

        [SerializeField]
        private string leftHandTag = "LeftHand";
        [SerializeField]
        private string rightHandTag = "RightHand";

        private float timeSinceLastInteraction;
        /// <summary>
        /// Uniform factor applied to the initial pose; 1 reproduces it.
        /// </summary>
        private float targetScale = 1;
        /// <summary>
        /// Tween of the running reset, handed back to callers that ask for a reset while one is
        /// already running.
        /// </summary>
        private Tween lastResetTween;

        public bool IsIdle
        {
            get => isIdle;
            // Setting always stops the current idle loop. True starts a fresh one; false kills the
            // reset tweens if a reset is running, and the revolve tweens.
            private set
            {
                isIdle = value;
                if (idleCoroutine != null)
                {
                    StopCoroutine(idleCoroutine);
                }

                if (value)
                {
                    idleCoroutine = StartCoroutine(IdleCoroutine());
                }
                else
                {
                    idleCoroutine = null;
                    if (isResetting)
                    {
                        target.DOKill();
                    }

                    KillCustomTweens();
                }
            }
        }

        private void Awake()
        {
            initialPos = target.position;
            initialRotation = target.rotation;
            initialScale = target.localScale;
        }

        private void OnEnable()
        {
            timeSinceLastInteraction = 0;
            IsIdle = false;
            // Clears a reset state left over from before the component was disabled, so rotation
            // is allowed again.
            EnsureResetIsComplete();
        }

        private void FixedUpdate()
        {
            if (Time.frameCount < 1)
            {
                return;
            }

            // Deltas are taken every fixed step before rotating, so they measure hand motion over
            // one step.
            RecordHandDeltas();

            if (enableRotation && canRotate)
            {
                RotationUpdate(Time.fixedDeltaTime);
            }
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;

            RecalculateHandFlags();
            // Recomputed every frame, so a finished reset or a released hand lets rotation resume.
            canRotate = !isResetting && activeHands != HandFlags.BothHands;

            if (activeHands == HandFlags.None)
            {
                // No hands active.
                timeSinceLastInteraction += deltaTime;

                // The timer keeps counting while idle; the !IsIdle check stops the loop from
                // restarting every frame, and RegisterInteraction sets it back to zero.
                if (timeSinceLastInteraction >= 4f && !IsIdle)
                {
                    IsIdle = true;
                }
            }

            // Scaling waits until a running reset ends, since both write the target's pose.
            if (isResetting)
            {
                return;
            }

            if (enableScale && activeHands == HandFlags.BothHands)
            {
                ScaleUpdate(deltaTime);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag(leftHandTag))
            {
                isCollidingL = true;
            }

            if (other.CompareTag(rightHandTag))
            {
                isCollidingR = true;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag(leftHandTag))
            {
                isCollidingL = false;
            }

            if (other.CompareTag(rightHandTag))
            {
                isCollidingR = false;
            }
        }

        private IEnumerator IdleCoroutine()
        {
            // The first pass runs on the next frame, not inside the setter's StartCoroutine call.
            yield return null;
            Tween lastTween;

            // Reads the field, so setting IsIdle to false ends the loop at the next check.
            Func<bool> interruptCondition = () => !isIdle;
            while (!interruptCondition.Invoke())
            {
                customIdleTweens.Clear();

                // Reset target to initial position.
                lastTween = ResetPositioning();
                yield return WaitForAtLeast(0, lastTween, interruptCondition);

                if (interruptCondition.Invoke())
                {
                    yield break;
                }

                // Idle rotation animation.
                lastTween = StartIdle();
                yield return WaitForAtLeast(0, lastTween, interruptCondition);

                if (interruptCondition.Invoke())
                {
                    yield break;
                }

                // The finished revolve is dropped from the list before the pivot poses start.
                KillCustomTweens();

                // Pivot animation sequence.
                for (int animIndex = 0; animIndex < animPivots.Length; animIndex++)
                {
                    lastTween = PerformAnimation(animIndex);
                    yield return WaitForAtLeast(idleDelay, lastTween, interruptCondition);

                    if (interruptCondition.Invoke())
                    {
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the tween completes, then until minDuration has passed since the call, so
        /// the wait lasts the longer of the two. With idleDelay 5 and a 1-second tween, each pivot
        /// takes 5 seconds. An interrupt ends it early, and a tween that is no longer active only
        /// logs and moves on to the time wait.
        /// </summary>
        private IEnumerator WaitForAtLeast(float minDuration, Tween tween, Func<bool> interruptCondition)
        {
            float startTime = Time.time;
            bool isComplete = false;
            // Added next to any callbacks already on the tween, such as the reset's
            // EnsureResetIsComplete.
            tween.onComplete += () =>
            {
                isComplete = true;
            };

            if (tween.IsActive())
            {
                while (!isComplete)
                {
                    if (interruptCondition != null && interruptCondition.Invoke())
                    {
                        yield break;
                    }
                    yield return null;
                }
            }
            else
            {
                Debug.LogWarning("The last tween was killed!");
            }

            if (minDuration > 0)
            {
                while (Time.time - startTime < minDuration)
                {
                    if (interruptCondition != null && interruptCondition.Invoke())
                    {
                        yield break;
                    }
                    yield return null;
                }
            }
        }

        private void RecalculateHandFlags()
        {
            HandFlags previous = activeHands;
            HandFlags current = HandFlags.None;

            if (palmL.gameObject.activeInHierarchy)
            {
                current |= HandFlags.LeftHand;
            }

            if (palmR.gameObject.activeInHierarchy)
            {
                current |= HandFlags.RightHand;
            }

            // Only a change calls OnHandFlagsChanged, which gets the old flags for comparison.
            if (current != previous)
            {
                activeHands = current;
                OnHandFlagsChanged(previous);
            }
        }

        private void OnHandFlagsChanged(HandFlags previous)
        {
            // Each time both hands come in, scaling restarts from factor 1 about the
            // HologramCamera instance's position.
            if (activeHands == HandFlags.BothHands)
            {
                targetScale = 1.0f;
                scalePivot = HologramCamera.Instance.transform.position;
            }

            // The first hand in ends idle and restarts the countdown.
            if (previous == HandFlags.None && activeHands != HandFlags.None)
            {
                RegisterInteraction();
            }

            // The last hand out eases the target back.
            if (resetAfterInteraction && previous != HandFlags.None && activeHands == HandFlags.None)
            {
                ResetPositioning();
            }
        }

        /// <summary>
        /// Restarts the idle countdown and ends any idle loop; with resetImmediate it also snaps
        /// the target to its initial pose.
        /// </summary>
        public void RegisterInteraction(bool resetImmediate = false)
        {
            timeSinceLastInteraction = 0;
            IsIdle = false;

            if (resetImmediate)
            {
                ResetPositioningImmediate();
            }
        }

        private void RotationUpdate(float dt)
        {
            ConvertHandDeltasToRotation();
            // Example: momentum y 0.01, angularSpeed 400 and a 0.02 s step give 0.08° this step;
            // the clamp at maxSpeed 5 caps it at 40° per step.
            Quaternion deltaRotation = Quaternion.Euler(additiveRotation * angularSpeed * dt);

            switch (rotationSpace)
            {
                case Space.World:
                    target.rotation = deltaRotation * target.rotation;

                    // Also swings the target's position about the centre of this object's own
                    // collider, so it turns about that centre rather than its pivot.
                    if (tryRotateAroundCenter && TryGetComponent(out Collider collider))
                    {
                        Vector3 direction = target.position - collider.bounds.center;
                        Vector3 rotated = deltaRotation * direction;
                        target.position = collider.bounds.center + rotated;
                    }
                    break;
                case Space.Self:
                    // Pre-multiplying the local rotation turns it about the parent's axes.
                    target.localRotation = deltaRotation * target.localRotation;
                    break;
                default:
                    throw new System.NotImplementedException($"Rotation space not implemented: {rotationSpace.ToString()}");
            }

            // Drag comes after applying the rotation: at 0.8, momentum falls to about 11% after
            // ten steps without new hand motion.
            additiveRotation *= angularDrag;
        }

        private void RecordHandDeltas()
        {
            Vector3 currentHandPosL = palmL.transform.position;
            Vector3 currentHandPosR = palmR.transform.position;

            if ((activeHands & HandFlags.LeftHand) != 0)
            {
                handDeltaL = currentHandPosL - previousHandPosL;
            }
            else
            {
                // An inactive hand adds nothing and loses its contact. Its position is still
                // stored below, so it has a base when it comes back.
                isCollidingL = false;
                handDeltaL = Vector3.zero;
            }

            if ((activeHands & HandFlags.RightHand) != 0)
            {
                handDeltaR = currentHandPosR - previousHandPosR;
            }
            else
            {
                isCollidingR = false;
                handDeltaR = Vector3.zero;
            }

            previousHandPosL = currentHandPosL;
            previousHandPosR = currentHandPosR;
        }

        private void ConvertHandDeltasToRotation()
        {
            if (isCollidingL)
            {
                if (doXRotation)
                {
                    // Moving a hand up turns about X, and moving it right turns negatively about
                    // Y; the deltas of both touching hands add.
                    additiveRotation.x += handDeltaL.y;
                }

                if (doYRotation)
                {
                    additiveRotation.y += -handDeltaL.x;
                }
            }

            if (isCollidingR)
            {
                if (doXRotation)
                {
                    additiveRotation.x += handDeltaR.y;
                }

                if (doYRotation)
                {
                    additiveRotation.y += -handDeltaR.x;
                }
            }

            additiveRotation.x = Mathf.Clamp(additiveRotation.x, -maxSpeed, maxSpeed);
            additiveRotation.y = Mathf.Clamp(additiveRotation.y, -maxSpeed, maxSpeed);
        }

        private void ScaleUpdate(float dt)
        {
            // Momentum is cleared so the target doesn't keep spinning after a hand is released.
            additiveRotation = Vector3.zero;
            ApplyScaleModeRotation();

            float worldDistance = Vector3.Distance(palmL.position, palmR.position);
            // Example with (0.1, 0.5, 1, 2): palms 0.3 apart map to 1.5, and 0.7 apart would map
            // to 2.5 and clamp to 2. From 1, the factor moves a quarter of the way each frame, so
            // it reaches 1.125 after the first.
            worldDistance = worldDistance.Remap(
                minMaxRangeToMinMaxScale.x,
                minMaxRangeToMinMaxScale.y,
                minMaxRangeToMinMaxScale.z,
                minMaxRangeToMinMaxScale.w);
            worldDistance = Mathf.Clamp(worldDistance, minMaxRangeToMinMaxScale.z, minMaxRangeToMinMaxScale.w);
            scalePivot.y = yOffset;
            targetScale = Mathf.Lerp(targetScale, worldDistance, 0.25f);

            ApplyScale();
        }

        private void ApplyScaleModeRotation()
        {
            Vector3 direction = palmR.position - palmL.position;
            direction.y = 0;
            direction.Normalize();

            // The target's forward points up and its up follows the left-to-right palm direction
            // flattened onto the ground, then scaleRotOffset is added; Slerp covers a quarter of
            // the way each frame.
            Quaternion fullRotation = Quaternion.LookRotation(Vector3.up, direction) * Quaternion.Euler(scaleRotOffset);
            target.rotation = Quaternion.Slerp(target.rotation, fullRotation, 0.25f);
        }

        private void ApplyScale()
        {
            // Scales the initial pose, not the current one, about the pivot: pivot (0, 1, 0),
            // initial position (0, 1, 2) and factor 1.5 give (0, 1, 3). Scale uses initialScale.x
            // on all axes.
            Vector3 offset = initialPos - scalePivot;
            float ls = targetScale * initialScale.x;

            target.position = scalePivot + targetScale * offset;
            target.localScale = new Vector3(ls, ls, ls);
        }

        private void ResetPositioningImmediate()
        {
            additiveRotation = Vector3.zero;

            // Killing also fires a running reset tween's onKill, which clears the same flags as
            // the call below.
            target.DOKill();
            target.position = initialPos;
            target.rotation = initialRotation;
            target.localScale = initialScale;

            EnsureResetIsComplete();
        }

        private Tween ResetPositioning()
        {
            // A second request returns the running tween instead of restarting it, so callers can
            // wait on it.
            if (isResetting)
            {
                return lastResetTween;
            }

            isResetting = true;
            canRotate = false;
            additiveRotation = Vector3.zero;

            target.DOKill();
            target.DOMove(initialPos, resetTime).SetEase(resetEase);
            target.DORotateQuaternion(initialRotation, resetTime).SetEase(resetEase);

            // The three tweens share resetTime, so the scale tween stands for all of them. Both
            // onKill and onComplete clear the flags, so a reset cut short by DOKill doesn't leave
            // rotation blocked.
            Tween lastTween = target.DOScale(initialScale, resetTime).SetEase(resetEase);
            lastTween.onComplete += EnsureResetIsComplete;
            lastTween.onKill += EnsureResetIsComplete;

            lastResetTween = lastTween;
            return lastTween;
        }

        private void EnsureResetIsComplete()
        {
            isResetting = false;
            canRotate = true;
            lastResetTween = null;
        }

        private Tween StartIdle()
        {
            target.DOKill();
            // The end value is a world-axis add of the initial rotation's Euler angles plus 360°
            // about Y. With slowRotate it lasts nine times animDuration, otherwise
            // slowAnimDuration (9 s or 2 s with the defaults). The tween comes from DOTween.To and
            // isn't tied to target, so it is tracked in customIdleTweens.
            Tween tween = CustomDOTweenExtensions.DORevolve(
                target: target,
                pivot: revolvePivot,
                endEulerAngles: initialRotation.eulerAngles + new Vector3(0, 360, 0),
                duration: slowRotate ? 9 * animDuration : slowAnimDuration,
                rotateMode: RotateMode.WorldAxisAdd);
            tween.SetEase(rotateEase);
            customIdleTweens.Add(tween);
            return tween;
        }

        private Tween PerformAnimation(int index)
        {
            target.DOKill();
            // Rotation comes from the pivot's local rotation and position from its world position.
            // The move tween is returned for waiting; all three share animDuration.
            target.DOLocalRotateQuaternion(animPivots[index].localRotation, animDuration).SetEase(animEase);
            target.DOScale(animPivots[index].localScale, animDuration).SetEase(animEase);
            return target.DOMove(animPivots[index].position, animDuration).SetEase(animEase);
        }

        private void KillCustomTweens()
        {
            foreach (Tween t in customIdleTweens)
            {
                // Tweens that have already finished or been killed are skipped.
                if (t != null && t.active)
                {
                    t.Kill();
                }
            }

            customIdleTweens.Clear();
        }
    }
}

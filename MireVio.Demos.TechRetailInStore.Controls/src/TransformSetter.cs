/*
 * Each time the component is enabled, it writes a stored local position, rotation and scale onto
 * each listed target transform, skipping entries whose target is null.
 */
using System;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    /// <summary>
    /// Useful for setting the transforms of other objects when this behaviour gets enabled.
    /// </summary>
    public class TransformSetter : MonoBehaviour
    {
        [Serializable]
        private struct LocalTransformValue
        {
            public Transform target;
            public Vector3 localPosition;
            public Vector3 localEulerAngles;
            public Vector3 localScale;
            /// <summary>
            /// Returns false without changing anything when target is unassigned or destroyed;
            /// OnEnable ignores this result.
            /// </summary>
            public bool Apply()
            {
                if (target == null)
                    return false;
                target.localPosition = localPosition;
                target.localEulerAngles = localEulerAngles;
                target.localScale = localScale;
                return true;
            }
        }

        [SerializeField] private LocalTransformValue[] localValues = new LocalTransformValue[0];

        private void OnEnable()
        {
            // Runs on every enable, not only the first, so toggling the object back on reapplies
            // the values.
            for (int i = 0; i < localValues.Length; i++)
                localValues[i].Apply();
        }
    }
}

/*
 * Every frame, in edit mode as well, resizes a BoxCollider to fit what a source object shows. It
 * gathers a world-space box from the renderers and colliders of the source (or of this object),
 * and if asked from its children and pivot points. It converts that box into the collider's space,
 * shrinks it by a per-axis percentage and writes size and centre. The collider is found on Reset
 * or assigned, and nothing happens while it is unset.
 */
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    [ExecuteAlways]
    public class AutomaticBoxColliderBounds : MonoBehaviour
    {
        [SerializeField]
        private bool recursive = true;
        /// <summary>
        /// Per-axis factor on the measured size; OnValidate keeps each at zero or above, and the
        /// centre is not affected by it.
        /// </summary>
        [SerializeField]
        private Vector3 sizePercentage = new Vector3(0.8f, 0.8f, 0.8f);

        [SerializeField]
        private BoxCollider boxCollider;
        [SerializeField]
        private GameObject source;
        /// <summary>
        /// When set, each visited transform's position counts as a zero-size point, so objects with
        /// no renderer or collider still widen the box.
        /// </summary>
        [SerializeField]
        private bool includeTransformPivots;

        private void Reset()
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        private void OnValidate()
        {
            for (int i = 0; i < 3; i++)
            {
                sizePercentage[i] = Mathf.Max(0.0f, sizePercentage[i]);
            }
        }

        private void Update()
        {
            if (boxCollider != null)
            {
                GameObject target = source != null ? source : gameObject;

                Bounds bounds = CalculateBounds(target, recursive, includeTransformPivots);

                // The bounds are gathered in world space; the collider's size and centre are in its
                // own space, so the world box is taken there as the smallest box that holds it.
                Transform space = boxCollider.transform;
                Vector3 localSize = Vector3.zero;
                // Each world axis is sent through the collider's inverse transform and the
                // absolute parts are summed. Example: a collider turned 90° about Y with unit
                // scale turns world size (2, 1, 4) into local size (4, 1, 2); with a scale of 2 it
                // would be (2, 0.5, 1).
                for (int i = 0; i < 3; i++)
                {
                    Vector3 edge = Vector3.zero;
                    edge[i] = bounds.size[i];
                    edge = space.InverseTransformVector(edge);
                    localSize += new Vector3(Mathf.Abs(edge.x), Mathf.Abs(edge.y), Mathf.Abs(edge.z));
                }
                bounds = new Bounds(space.InverseTransformPoint(bounds.center), localSize);

                Vector3 size = bounds.size;
                // With the default 0.8 on every axis, (4, 1, 2) becomes (3.2, 0.8, 1.6) around the
                // same centre.
                for (int i = 0; i < 3; i++)
                {
                    size[i] *= sizePercentage[i];
                }
                bounds.size = size;

                // Both are in the collider's own space, as its fields are.
                boxCollider.size = bounds.size;
                boxCollider.center = bounds.center;
            }
        }

        /// <summary>
        /// A null object gives the empty box. An object inactive in the hierarchy gives only its
        /// pivot point, or the empty box when pivots are off. Otherwise the recursive walk starts
        /// from the empty box.
        /// </summary>
        private Bounds CalculateBounds(GameObject gameObject, bool recursive, bool includeTransformPivots)
        {
            if (gameObject == null)
            {
                return new Bounds();
            }

            if (!gameObject.activeInHierarchy)
            {
                if (includeTransformPivots)
                {
                    return GetDefaultBounds(gameObject);
                }
                else
                {
                    return new Bounds(); // The default -> (center: 0, 0, 0; size: 0, 0, 0)
                }
            }

            Bounds currentBounds = new Bounds();
            return CalculateBounds(gameObject, recursive, includeTransformPivots, ref currentBounds);
        }

        private Bounds CalculateBounds(
            GameObject gameObject,
            bool recursive,
            bool includeTransformPivots,
            ref Bounds currentBounds)
        {
            // Skips inactive objects.
            if (!gameObject.activeSelf)
            {
                return currentBounds;
            }

            if (includeTransformPivots)
            {
                Bounds defaultBounds = GetDefaultBounds(gameObject);

                // The empty box stands for "nothing found yet": the first box found replaces it
                // instead of being merged, so the world origin is not pulled in. A real box of
                // zero size at the origin is treated the same way.
                if (currentBounds == new Bounds())
                {
                    currentBounds = defaultBounds;
                }
                else
                {
                    currentBounds.Encapsulate(defaultBounds);
                }
            }

            if (TryGetBounds(gameObject, out Bounds bounds))
            {
                if (currentBounds == new Bounds())
                {
                    currentBounds = bounds;
                }
                else
                {
                    currentBounds.Encapsulate(bounds);
                }
            }

            if (recursive)
            {
                foreach (Transform child in gameObject.transform)
                {
                    // Children write into the same box through ref, so the returned value isn't
                    // needed here.
                    CalculateBounds(child.gameObject, recursive, includeTransformPivots, ref currentBounds);
                }
            }

            return currentBounds;
        }

        private bool TryGetBounds(GameObject gameObject, out Bounds bounds)
        {
            // A renderer wins over a collider on the same object; the collider being sized is never
            // taken, so it never measures itself.
            if (gameObject.TryGetComponent(out Renderer renderer))
            {
                bounds = renderer.bounds;
                return true;
            }
            else if (gameObject.TryGetComponent(out Collider collider) && collider != boxCollider)
            {
                bounds = collider.bounds;
                return true;
            }
            else
            {
                bounds = new Bounds();
                return false;
            }
        }

        private Bounds GetDefaultBounds(GameObject gameObject)
        {
            return new Bounds(gameObject.transform.position, Vector3.zero);
        }
    }
}

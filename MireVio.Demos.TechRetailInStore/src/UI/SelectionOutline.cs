/*
 * Toggles a highlight image and reports its life cycle to the nearest ISelectionOutlineListener
 * found from this GameObject up through its parents. That listener learns when the outline is
 * enabled, disabled or shown, which lets a group track its members and hide the others when one
 * shows. Hide sends no notice. A wired button calls Show on each press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MireVio.Demos.TechRetailInStore.UI
{
    public class SelectionOutline : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private Button button;
        /// <summary>
        /// Mirrors whether the highlight image is on; Awake overwrites the inspector value with the
        /// image's actual state.
        /// </summary>
        [SerializeField]
        private bool isShowing;

        [System.NonSerialized]
        private bool wasShowing;

        private void Awake()
        {
            isShowing = image.enabled;
        }

        private void OnEnable()
        {
            if (button != null)
            {
                button.onClick.AddListener(Show);
            }
           // ExecuteHierarchy checks this GameObject and then each parent in turn, calling only
           // the first handler it finds; eventData is null because these calls never read it.
           ExecuteEvents.ExecuteHierarchy<ISelectionOutlineListener>(
                gameObject,
                null,
                (handler, eventData) =>
                {
                    handler.OnSelectionEnabled(this);
                }
            );
        }

        private void OnDisable()
        {
            if (button != null)
            {
                button.onClick.RemoveListener(Show);
            }
            ExecuteEvents.ExecuteHierarchy<ISelectionOutlineListener>(
                gameObject,
                null,
                (handler, eventData) =>
                {
                    handler.OnSelectionDisabled(this);
                }
            );
        }

        /// <summary>
        /// Acts only when isShowing differs from the last value seen, then applies it once; a
        /// repeat call with no change does nothing.
        /// </summary>
        private void ValidateShow()
        {
            if (isShowing != wasShowing)
            {
                wasShowing = isShowing;

                if (isShowing)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        public void SetVisible(bool value)
        {
            if (value)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public void Show()
        {
            isShowing = true;
            image.enabled = true;
            // The image is enabled before the listener is told, so a listener that hides the other
            // outlines leaves this one visible.
            ExecuteEvents.ExecuteHierarchy<ISelectionOutlineListener>(
                gameObject,
                null,
                (handler, eventData) =>
                {
                    handler.OnShown(this);
                }
            );
        }

        public void Hide()
        {
            isShowing = false;
            // No notice is sent here, so hiding never makes another outline show.
            image.enabled = false;
        }
    }
}

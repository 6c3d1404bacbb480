/*
 * Creates one SetViewableViewButton per view of a bound ViewableGameObject by cloning a hidden
 * template button under the same parent. It also tells a SelectionOutlineGroup which button to
 * outline: ShouldBeSelected picks the button whose view name equals the cached current view name.
 * Bind replaces the old clones, installs that function and refreshes the selection. OnEnable and
 * OnDisable add and remove the function so it only applies while this group is enabled.
 */
using UnityEngine;


namespace MireVio.Demos.TechRetailInStore.UI {
    public class ViewableGameObjectButtonGroup : MonoBehaviour, IComponentBindable<ViewableGameObject> {
        [SerializeField]
        private SetViewableViewButton sampleButton = null;
        [SerializeField]
        private SelectionOutlineGroup selectionGroup = null;

        private ViewableGameObject target;
        private SetViewableViewButton[] buttons;
        private string currentViewName;

        public ViewableGameObject BoundObject => target;

        private void Awake() {
            // The template is kept hidden, and each clone is activated explicitly after
            // Instantiate.
            sampleButton.gameObject.SetActive(false);
        }

        private void OnEnable() {
            // Before the first Bind there is no target, so the selection function is left unset;
            // the view may have changed since the name was cached, so it is read again first.
            if(target != null) {
                currentViewName = target.CurrentViewName;
                selectionGroup.SetAutoUpdateFunction(ShouldBeSelected);
            }
        }

        private void OnDisable() {
            // The function is cleared only if the group still holds this object's function, so a
            // function set by another owner stays in place.
            if(selectionGroup.IsAutoUpdateFunction(ShouldBeSelected)) {
                selectionGroup.SetAutoUpdateFunction(null);
            }
        }

        private void DeleteButtons() {
            if(buttons != null) {
                foreach(var button in buttons) {
                    if(button != null) {
                        // Hidden at once so its outline leaves the selection group before the
                        // rebind's AutoUpdate; Destroy only takes effect at the end of the frame.
                        button.gameObject.SetActive(false);
                        Destroy(button.gameObject);
                    }
                }
            }
            buttons = null;
        }

        public void Bind(ViewableGameObject target) {
            this.target = target;
            DeleteButtons();
            // AllViews must yield no more views than ViewCount, or the indexing below throws.
            buttons = new SetViewableViewButton[target.ViewCount];
            int i = 0;
            foreach(ViewableGameObject.ViewData view in target.AllViews) {
                // Clones share the template's parent, so they appear as siblings of the template.
                var newViewButton = Instantiate(sampleButton, sampleButton.transform.parent);
                newViewButton.gameObject.SetActive(true);
                newViewButton.Bind(target, view.name);
                buttons[i] = newViewButton;
                i++;
            }
            if(target != null) {
                selectionGroup.SetAutoUpdateFunction(ShouldBeSelected);
                UpdateSelection();
            } else {
                if(selectionGroup.IsAutoUpdateFunction(ShouldBeSelected)) {
                    selectionGroup.SetAutoUpdateFunction(null);
                }
            }
        }

        private void UpdateSelection() {
            // The name is re-read first so that ShouldBeSelected compares against the view that is
            // current now.
            currentViewName = target.CurrentViewName;
            selectionGroup.AutoUpdate();
        }

        private bool ShouldBeSelected(SelectionOutline selection) {
            // An outline without a SetViewableViewButton component is never selected.
            return selection.TryGetComponent(out SetViewableViewButton button) && button.ViewName == currentViewName;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI
{
    public class EnvironmentSwitcherButtonGroup :
        MonoBehaviour,
        IComponentBindable<EnvironmentSwitcher>
    {
        #region Inspector
        [SerializeField]
        private EnvironmentSwitcherButton sampleButton;
        [SerializeField]
        private SelectionOutlineGroup selectionGroup;
        #endregion

        private EnvironmentSwitcher target;
        private EnvironmentSwitcherButton[] buttons;
        private string currentEnvironmentName;

        /// <summary>
        /// Occurs after section UI <see cref="Bind(EnvironmentSwitcher)"/> has occurred.
        /// </summary>
        public event System.Action onAfterBind;

        public EnvironmentSwitcher BoundObject
            => target;
        /// <summary>
        /// Represents the number of buttons currently active on the group.
        /// </summary>
        public int ButtonCount
            => buttons?.Length ?? 0;

        /// <summary>
        /// No bounds check is made: an index outside 0..ButtonCount-1 throws once buttons exist.
        /// </summary>
        public EnvironmentSwitcherButton GetButton(int index)
        {
            if(buttons == null)
            {
                return null;
            }
            return buttons[index];
        }

        private void Awake()
        {
            sampleButton.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Restores the selection rule when the group is enabled again, but only if a target is
            // bound.
            if (target != null)
            {
                selectionGroup.SetAutoUpdateFunction(ShouldBeSelected);
            }
        }

        private void OnDisable()
        {
            // Clears the rule only if it is still this group's own, so a rule set by another owner
            // is left in place.
            if (selectionGroup.IsAutoUpdateFunction(ShouldBeSelected))
            {
                selectionGroup.SetAutoUpdateFunction(null);
            }
        }

        private void DeleteButtons()
        {
            if (buttons != null)
            {
                foreach (var button in buttons)
                {
                    if (button != null)
                    {
                        // Hidden at once so its outline leaves the selection group before the
                        // rebind's AutoUpdate; Destroy only takes effect at the end of the frame.
                        button.gameObject.SetActive(false);
                        Destroy(button.gameObject);
                    }
                }
            }
            buttons = null;
        }

        /// <summary>
        /// Binds a <see cref="EnvironmentSwitcher"/> to this UI.
        /// </summary>
        /// <param name="target">The switcher to bind.</param>
        public void Bind(EnvironmentSwitcher target)
        {
            // A null target unbinds: the old buttons go, none are made, and the null branch below
            // clears the selection rule.
            DeleteButtons();
            this.target = target;
            var environmentList = target == null
                ? new List<EnvironmentSwitcher.Environment>()
                : new List<EnvironmentSwitcher.Environment>(target.AllEnvironments);
            buttons = new EnvironmentSwitcherButton[environmentList.Count];
            var index = 0;
            foreach (var environment in environmentList)
            {
                var button = Instantiate(
                        sampleButton,
                        sampleButton.transform.parent);
                // Bound before being activated, so the button's OnEnable runs with its data
                // already set.
                button.Bind(target, environment.name);
                button.gameObject.SetActive(true);
                buttons[index] = button;
                index++;
            }

            if (target != null)
            {
                // Setting the rule already triggers AutoUpdate once, with the previous name;
                // UpdateSelection then refreshes the name and highlights again.
                selectionGroup.SetAutoUpdateFunction(ShouldBeSelected);
                UpdateSelection();
            }
            else if (selectionGroup.IsAutoUpdateFunction(ShouldBeSelected))
            {
                selectionGroup.SetAutoUpdateFunction(null);
            }

            onAfterBind?.Invoke();
        }

        private void UpdateSelection()
        {
            // The active name is saved before AutoUpdate, because ShouldBeSelected compares each
            // button against it.
            currentEnvironmentName = target.GetActiveEnvironment().name;
            selectionGroup.AutoUpdate();
        }

        /// <summary>
        /// Method to determine if a <see cref="SelectionOutline"/> should be selected.
        /// </summary>
        private bool ShouldBeSelected(SelectionOutline selection)
        {
            // Outlines that are not environment buttons are never chosen as selected.
            return selection.TryGetComponent<EnvironmentSwitcherButton>(out var button) && 
                button.EnvironmentName == currentEnvironmentName;
        }
    }
}

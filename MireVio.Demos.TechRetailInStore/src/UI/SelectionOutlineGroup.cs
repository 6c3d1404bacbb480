using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MireVio.Demos.TechRetailInStore.UI
{
    /// <summary>
    /// Manages a group of <see cref="SelectionOutline"/>s, so that
    /// only one can be displayed at a given time.
    /// </summary>
    public class SelectionOutlineGroup :
        MonoBehaviour,
        IEnumerable<SelectionOutline>,
        ISelectionOutlineListener
    {
        /// <summary>
        /// When null, AutoUpdate throws; set it through SetAutoUpdateFunction.
        /// </summary>
        private System.Func<SelectionOutline, bool> selectedCondition;
        
        private List<SelectionOutline> members = new List<SelectionOutline>();

        private void OnEnable()
        {
            // Waits one frame before collecting the children, so outlines that are enabled in the
            // same frame are all picked up; entries already present are skipped.
            StartCoroutine(Delay(1, () =>
            {
                var children = GetComponentsInChildren<SelectionOutline>(false);
                foreach (var child in children)
                {
                    if (!members.Contains(child))
                    {
                        members.Add(child);
                    }
                }
            }));
        }

        private void OnDisable()
        {
            // Emptied on disable; the OnSelectionEnabled events and the delayed scan build the
            // list again.
            members.Clear();
        }

        #region IEnumerable
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<SelectionOutline> GetEnumerator()
        {
            foreach (var selection in members)
            {
                yield return selection;
            }
        }
        #endregion

        private IEnumerator Delay(int frames, System.Action callback)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            callback();
        }

        #region ISelectionOutlineListener
        public void OnSelectionEnabled(SelectionOutline selection)
        {
            if (!members.Contains(selection))
            {
                members.Add(selection);
            }
        }

        public void OnSelectionDisabled(SelectionOutline selection)
        {
            members.Remove(selection);
        }

        public void OnShown(SelectionOutline selection)
        {
            // An outline that has left the group, such as a deleted button's, hides no one.
            if (!members.Contains(selection))
            {
                return;
            }
            // Keeps a single outline visible: all the others are hidden, and destroyed members are
            // skipped.
            foreach(var member in members)
            {
                if (member != null && member != selection)
                {
                    member.Hide();
                }
            }
        }
        #endregion

        /// <summary>
        /// Highlights one of the selections by default, if it's available to be highlighted.
        /// Otherwise, nothing will be highlighted. Does not work unless a valid auto update
        /// function has been set (See <see cref="SetAutoUpdateFunction(System.Func{SelectionOutline, bool})"/>).
        /// </summary>
        public void AutoUpdate()
        {
            if (selectedCondition == null)
            {
                throw new System.InvalidOperationException("You must set the auto-update function first to use this feature! (See: SetAutoUpdateFunction)");
            }

            // Only the first member that matches is shown; every other member is hidden. If none
            // match (-1), all of them are hidden.
            int outlineIndex = -1;
            for (int i = 0; i < members.Count; i++)
            {
                if (selectedCondition(members[i]))
                {
                    outlineIndex = i;
                    break;
                }
            }
            if (outlineIndex >= 0)
            {
                members[outlineIndex].Show();
            }
            // Hides the members before and after the match, so the match is not hidden again after
            // Show has run.
            for (int i = 0; i < outlineIndex; i++)
            {
                if (members[i] != null)
                {
                    members[i].Hide();
                }
            }
            for (int i = outlineIndex + 1; i < members.Count; i++)
            {
                if (members[i] != null)
                {
                    members[i].Hide();
                }
            }
        }

        /// <summary>
        /// Determines if the selected condition function is the same as the one passed in.
        /// Returns true or false accordingly; always false if the value is null.
        /// </summary>
        /// <param name="selectedCondition">The delegate to check.</param>
        /// <returns>Returns whether or not they are the same function.</returns>
        public bool IsAutoUpdateFunction(System.Func<SelectionOutline, bool> selectedCondition)
        {
            // Delegate equality compares the target and the method, so a fresh method-group
            // delegate of the same method on the same object still matches.
            return this.selectedCondition == selectedCondition;
        }

        /// <summary>
        /// Sets the delegate that can be used to determine whether or not a selection is
        /// active by default for when this outline group updates.
        /// </summary>
        /// <param name="selectedCondition">The condition function to use.</param>
        public void SetAutoUpdateFunction(System.Func<SelectionOutline, bool> selectedCondition)
        {
            this.selectedCondition = selectedCondition;
            // Setting a non-null rule applies it at once, which throws nothing but highlights
            // members straight away.
            if (this.selectedCondition != null)
            {
                AutoUpdate();
            }
        }
    }
}

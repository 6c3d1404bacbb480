using System;
using System.Collections.Generic;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    /// <summary>
    /// Registers itself with the nearest ViewableGameObject parent while enabled, and that parent
    /// sorts handlers with CompareTo.
    /// </summary>
    public abstract class ViewStateHandler : MonoBehaviour, IComparable<ViewStateHandler>
    {
        /// <summary>
        /// Represents the priority of this <see cref="ViewStateHandler"/>.
        /// Higher numbers take priority. If two or more handlers are set
        /// to the <i>same</i> priority number, results are undefined.
        /// </summary>
        [SerializeField]
        private int priority = 0;
        private ViewableGameObject viewable;
        /// <summary>
        /// Enumerates the state names this handler supports.
        /// </summary>
        public abstract IEnumerable<string> SupportedStates { get; }

        /// <summary>
        /// Represents the number of states this handler has. In most cases, it
        /// will be equivalent to the number of objects in <see cref="SupportedStates"/>.
        /// </summary>
        public abstract int StateCount { get; }

        /// <summary>
        /// A method that will be called when the  parent <see cref="ViewableGameObject"/>
        /// wants to set a view state.
        /// </summary>
        public abstract void OnSetState(string name);

        /// <summary>
        /// Represents the parent <see cref="ViewableGameObject"/> this object belongs to. Will
        /// be <see langword="null"/> if no such object is found.
        /// </summary>
        public ViewableGameObject Viewable
            => viewable;

        /// <summary>
        /// Represents whether or not a custom view callback is valid. Returns
        /// <see langword="false"/>, by default.
        /// </summary>
        public bool HasCustomSetViewCallback
            => CustomSetViewCallback != null;

        /// <summary>
        /// Represents an override callback for when the parent <see cref="ViewableGameObject"/>
        /// sets a new view. Null by default.
        /// </summary>
        public virtual Func<Transform, ViewableGameObject.ViewData, bool> CustomSetViewCallback
            => null;

        protected virtual void OnEnable()
        {
            // Looked up again each time the component is enabled, so re-parenting takes effect on
            // the next enable.
            viewable = GetComponentInParent<ViewableGameObject>();
            if (viewable != null)
            {
                viewable.Add(this);
            }
        }

        /// <summary>
        /// Unregisters from the viewable found in OnEnable, even if the hierarchy has changed since
        /// then.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (viewable != null)
            {
                viewable.Remove(this);
            }
        }

        /// <summary>
        /// Ordered descending: a higher priority sorts first. For example, priorities 5 and 2 give
        /// 2 - 5 = -3, so the handler with 5 comes first.
        /// </summary>
        public int CompareTo(ViewStateHandler other)
        {
            return other.priority - priority;
        }
    }
}

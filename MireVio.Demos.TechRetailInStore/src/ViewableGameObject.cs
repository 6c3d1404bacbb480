using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace MireVio.Demos.TechRetailInStore
{
    [SelectionBase]
    public class ViewableGameObject : MonoBehaviour
    {
        /// <summary>
        /// A reference to a scriptable object containing a collection of
        /// <see cref="Sprite"/>s, where each individual Sprite represents a
        /// <see cref="ViewableGameObject"/> "view preview" image.
        /// </summary>
        [SerializeField]
        private ViewPreviewSpriteCollection previewSprites;
        /// <summary>
        /// Chosen in Reprioritize as the first handler, in priority order, that has a custom
        /// callback; null means DefaultSetView is used.
        /// </summary>
        private System.Func<Transform, ViewData, bool> setViewCallback;
        private string currentState;
        /// <summary>
        /// Represents the currently active <see cref="ViewData.stateName"/>.
        /// </summary>
        public string CurrentState
        {
            get => currentState;
        }

        /// <summary>
        /// Represents the number of available states for this
        /// <see cref="ViewableGameObject"/>.
        /// </summary>
        public int StateCount
        {
            // Sums each handler's own count, so states shared by two handlers are counted twice.
            get
            {
                var result = 0;
                foreach(var handler in handlers)
                {
                    result += handler.StateCount;
                }
                return result;
            }
        }

        /// <summary>
        /// Enumerates all <see cref="ViewStateHandler"/> state names.
        /// </summary>
        public IEnumerable<string> AllStates
        {
            // Yields handler by handler in the current priority order, without removing
            // duplicates.
            get
            {
                foreach(var handler in handlers)
                {
                    foreach(var state in handler.SupportedStates)
                    {
                        yield return state;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the preview sprite for the specified view by its name.
        /// </summary>
        /// <param name="viewName">The name of the view to look for.</param>
        public Sprite GetPreviewSprite(string viewName)
        {
            if (previewSprites == null)
            {
                return null;
            }

            return previewSprites.GetPreviewSprite(viewName);
        }

        /// <summary>
        /// Represents the currently active view name.
        /// </summary>
        public string CurrentViewName
        {
            get
            {
                // currentViewIndex stays -1 until SetView succeeds, so this returns null before
                // any view has been set.
                if (currentViewIndex >= 0)
                {
                    return views[currentViewIndex].name;
                }
                return null;
            }
        }

        /// <summary>
        /// Represents the currently active view data object.
        /// </summary>
        public ViewData CurrentViewData
        {
            get
            {
                if (currentViewIndex >= 0)
                {
                    return views[currentViewIndex];
                }
                // A default ViewData has a null name and a null objectPosition, so its Position is
                // the zero vector.
                return default;
            }
        }

        /// <summary>
        /// Represents the number of defined views belonging to this viewable.
        /// </summary>
        public int ViewCount
        {
            get => views.Length;
        }

        /// <summary>
        /// Enumerates all view data objects. No guaranteed order.
        /// </summary>
        public IEnumerable<ViewData> AllViews
        {
            get
            {
                for(int i = 0; i < views.Length; i++)
                {
                    yield return views[i];
                }
            }
        }

        /// <summary>
        /// Tries to retrieve a view with the name of <paramref name="viewName"/>.
        /// Returns <see langword="true"/> if found; <see langword="false"/> otherwise.
        /// </summary>
        public bool TryGetViewData(string viewName, out ViewData result)
        {
            for (int i = 0; i < views.Length; i++)
            {
                // Uses ordinal string equality, and the first match wins when views share a name.
                if (views[i].name == viewName)
                {
                    result = views[i];
                    return true;
                }
            }
            result = default;
            return false;
        }

        /// <summary>
        /// Adds a <see cref="ViewStateHandler"/> to this viewable object.
        /// If successful, returns <see langword="true"/>; <see langword="false"/>
        /// if the handler already exists. If <paramref name="handler"/> is <see langword="null"/>,
        /// throws an exception.
        /// </summary>
        /// <param name="handler">The handler to add.</param>
        /// <returns>Whether or not the handler was successfully added.</returns>
        public bool Add(ViewStateHandler handler)
        {
            if (handler == null)
            {
                throw new System.ArgumentNullException("handler");
            }
            if (handlers.Contains(handler))
            {
                return false;
            }
            else
            {
                handlers.Add(handler);
                // Every add or remove re-sorts the handlers and picks the view callback again, so
                // priority order and the chosen callback stay current.
                Reprioritize();
                return true;
            }
        }

        /// <summary>
        /// Removes a <see cref="ViewStateHandler"/> from this viewable object.
        /// If successful, returns <see langword="true"/>; <see langword="false"/>
        /// if the handler doesn't exist. If <paramref name="handler"/> is
        /// <see langword="null"/>, throws an exception.
        /// </summary>
        /// <param name="handler">The handler to remove.</param>
        /// <returns>Whether or not the handler was successfully removed.</returns>
        public bool Remove(ViewStateHandler handler)
        {
            if (handler == null)
            {
                throw new System.ArgumentNullException("handler");
            }
            if (handlers.Remove(handler))
            {
                Reprioritize();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sorts highest priority first (see ViewStateHandler.CompareTo), so the highest-priority
        /// handler that has a custom callback wins.
        /// </summary>
        private void Reprioritize()
        {
            handlers.Sort();
            setViewCallback = null;
            foreach (var handler in handlers)
            {
                if (handler.HasCustomSetViewCallback)
                {
                    setViewCallback = handler.CustomSetViewCallback;
                    break;
                }
            }
        }

        /// <summary>
        /// Resets the view back to its first entry in <see cref="AllViews"/>. If
        /// there are no views, does nothing.
        /// </summary>
        public void ResetView()
        {
            if (views.Length == 0)
            {
                return;
            }
            // Requires HologramCamera.Instance to exist; only the camera's transform is moved.
            var camera = HologramCamera.Instance.transform;
            SetView(camera, views[0].name);
        }

        /// <summary>
        /// Sets the view object to be located around a the specified position of
        /// one of its 'views', and corresponding rotation. Also, makes the view
        /// track the object.
        /// </summary>
        /// <param name="viewName">The name of the view defined in <see cref="views"/>.</param>
        public void SetView(Transform camera, string viewName)
        {
            if (camera == null)
            {
                throw new System.ArgumentNullException("camera");
            }
            int viewIndex = -1;
            for (int i = 0; i < views.Length; i++)
            {
                if (views[i].name == viewName)
                {
                    viewIndex = i;
                    break;
                }
            }
            // Throws before any state changes, so an unknown name leaves the current view and
            // state as they were.
            if (viewIndex < 0)
            {
                throw new System.NotSupportedException("Unsupported view name: " + viewName);
            }

            // Set before the callback runs, so a callback that reads CurrentViewData sees the new
            // view.
            currentViewIndex = viewIndex;
            var handled = false;
            // A callback that returns false, or throws (logged), leaves the placement to the
            // default.
            if (setViewCallback != null)
            {
                try
                {
                    handled = setViewCallback.Invoke(camera, views[viewIndex]);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (!handled)
            {
                DefaultSetView(camera, views[viewIndex]);
            }
            // Runs after the camera has moved, whichever placement path was taken.
            SetState(views[viewIndex].stateName);
        }

        /// <summary>
        /// Sets the camera to the transform based on the view provided.
        /// </summary>
        public void DefaultSetView(Transform camera, ViewData view)
        {
            camera.position = view.Position;
            camera.rotation = view.Rotation;
        }

        /// <summary>
        /// Sets the current view state of the viewable object.
        /// </summary>
        public void SetState(string name)
        {
            // Stored before handlers are notified, and a handler that throws does not stop the
            // rest.
            currentState = name;
            foreach(var handler in handlers)
            {
                try
                {
                    handler.OnSetState(name);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        [SerializeField]
        private ViewData[] views = new ViewData[0];
        private List<ViewStateHandler> handlers = new List<ViewStateHandler>();
        /// <summary>
        /// -1 means no view has been set yet.
        /// </summary>
        private int currentViewIndex = -1;

        [System.Serializable]
        public struct ViewData
        {
            public string name;

            /// <summary>
            /// Keeps data that was serialized under the old field name "pivot".
            /// </summary>
            [FormerlySerializedAs("pivot")]
            public Transform objectPosition;
            public string stateName;

            public Vector3 Position
            {
                get
                {
                    // A view with no transform assigned places the camera at the world origin with
                    // no rotation.
                    if (objectPosition != null)
                    {
                        return objectPosition.position;
                    }
                    else
                    {
                        return Vector3.zero;
                    }
                }
            }

            public Quaternion Rotation
            {
                get
                {
                    if (objectPosition != null)
                    {
                        return objectPosition.rotation;
                    }
                    else
                    {
                        return Quaternion.identity;
                    }
                }
            }
        }
    }
}

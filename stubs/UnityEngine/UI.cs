// Engine stand-in (not Unity itself): UnityEvent, UI Image and Button, the event system's hierarchy
// dispatch, and TextMeshPro's text component.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c == call);

        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    /// <summary>Player.Click fires onClick.</summary>
    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        [field: SerializeField] public Image image { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class BaseEventData { }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Runs the function on the first object, from root up through its parents, with an active T handler.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction)
            where T : IEventSystemHandler
        {
            for (var t = root.transform; t != null; t = t.parent)
            {
                bool handled = false;
                foreach (var c in t.gameObject.components.ToArray())
                    if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    {
                        callbackFunction(handler, eventData);
                        handled = true;
                    }
                if (handled) return t.gameObject;
            }
            return null;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        [field: UnityEngine.SerializeField] public string text { get; set; }
    }
}

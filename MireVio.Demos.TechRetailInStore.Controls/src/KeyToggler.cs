using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    /// <summary>
    /// Toggles object when a key is pressed.
    /// </summary>
    public class KeyToggler : MonoBehaviour
    {
        /// <summary>
        /// The key to toggle when pressed.
        /// </summary>
        [SerializeField] private KeyCode key = KeyCode.Alpha1;

        /// <summary>
        /// The objects to toggle. (GameObjects will have SetActive() called on them.)
        /// </summary>
        [SerializeField] internal List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// The objects to toggle but in the opposite way. (True will now be false.)
        /// </summary>
        [SerializeField] internal List<GameObject> oppositeObjects = new List<GameObject>();

        /// <summary>
        /// The current state of the toggler.
        /// </summary>
        private bool state;

        private void Awake()
        {
            // Toggle flips state from its default false, so the first call leaves objects active
            // and opposite objects inactive before any key press.
            Toggle();
        }

        private void Update()
        {
            // GetKeyDown is true only in the frame the key goes down, so holding the key toggles
            // once.
            if(Input.GetKeyDown(key))
                Toggle();
        }

        private void Toggle()
        {
            state = !state;
            var opposite = !state;
            // Null entries are skipped so a destroyed or unassigned slot in either list does not
            // throw.
            foreach (var obj in objects.Where(g => g != null))
                obj.SetActive(state);
            foreach (var obj in oppositeObjects.Where(g => g != null))
                obj.SetActive(opposite);
        }
    }
}

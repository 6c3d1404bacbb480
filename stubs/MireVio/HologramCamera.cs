// Stand-in for the maker's renderer plug-in (not the plug-in itself): the hologram camera component,
// reachable through its static Instance, and the displays it can target.
using UnityEngine;

namespace MireVio
{
    public class HologramCamera : MonoBehaviour
    {
        public static HologramCamera Instance { get; private set; }

        /// <summary>(int)target indexes Display.displays.</summary>
        public enum DisplayTarget
        {
            Display1, Display2
        }

        private void OnEnable() => Instance = this;
    }
}

/*
 * Maps a value linearly between ranges, unclamped: 0.3 in 0.1–0.5 becomes 1.5 in 1–2.
 */
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    public static class ExtensionMethods
    {
        public static float Remap(this float value, float from1, float to1, float from2, float to2)
        {
            return ((value - from1) / (to1 - from1)) * (to2 - from2) + from2;
        }
    }
}

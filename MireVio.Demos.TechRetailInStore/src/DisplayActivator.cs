/*
 * Activates a chosen extra display a set number of frames after Start, only in builds, by waiting
 * in a coroutine one frame per step.
 */
using System.Collections;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    public class DisplayActivator : MonoBehaviour
    {
        [Tooltip("The number of frames to wait after Start, before activating the given display.\n\nThis is important, because if the display is activated during the same frame as the HologramCamera automatically called Display.SetParams(...), this display will get its position messed up.\n\nTypically a value of at least 1 or greater should fix the issue.")]
        [Min(0)]
        [SerializeField]
        private int delayFrames = 1;

        [Tooltip("Which display to activate. Note that this only has an effect in builds, NOT in the editor.")]
        [SerializeField]
        private HologramCamera.DisplayTarget display = HologramCamera.DisplayTarget.Display2;

        private void Start()
        {
            if (!Application.isEditor)
            {
                StartCoroutine(SetDisplayAfterFrames());
            }
        }

        private IEnumerator SetDisplayAfterFrames()
        {
            // With delayFrames 0 the display is activated in the same frame as Start.
            for (int i = 0; i < delayFrames; i++)
            {
                yield return null;
            }
            // The enum's integer value indexes Display.displays and must be below the number of
            // connected displays.
            Display.displays[(int)display].Activate();
        }
    }
}

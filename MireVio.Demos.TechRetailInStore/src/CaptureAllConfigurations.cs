using System;
using System.Collections;
using MireVio.Blocks;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    /// <summary>
    /// Steps its object through every configuration; for each one it takes a screenshot, uploads it
    /// as a hologram and reports the configuration with both progresses once the upload completes.
    /// </summary>
    public class CaptureAllConfigurations : MonoBehaviour
    {
        [SerializeField]
        private CustomizableGameObject target;

        [Min(0)]
        [SerializeField]
        private float screenshotDelay = 1.0f;

        /// <summary>
        /// Identifies the latest capture run, so listeners can group what one run reports.
        /// </summary>
        public Guid RunId { get; private set; }

        public event Action<ConfigurationId, ScreenshotProgress, BlockUploadProgress> onCapture;

        public void CaptureAll()
        {
            StartCoroutine(CaptureAllCoroutine());
        }

        private IEnumerator CaptureAllCoroutine()
        {
            RunId = Guid.NewGuid();
            foreach (var id in target.ApplyAllCombinations())
            {
                // Waits so the screenshot shows the configuration just applied, after any colour fade
                // it started (CustomizableObjectDoTweenEnabler's takes 0.5 s) has ended.
                yield return new WaitForSeconds(screenshotDelay);
                var screenshot = BlocksClient.TakeScreenshot(HologramCamera.Instance);
                var upload = BlocksClient.Upload(screenshot, id.ToString());
                while (!upload.IsDone)
                {
                    yield return null;
                }
                onCapture?.Invoke(id, screenshot, upload);
            }
        }
    }
}

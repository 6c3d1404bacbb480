/*
 * Builds a row of color swatch buttons for one ColorPresetCustomizablePart by cloning a hidden
 * template button once per color. The clones go under the template's parent. Each Bind destroys
 * the previous clones before making new ones, so the row matches only the latest part.
 */
using System.Linq;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI
{
    public class ColorPresetTray : MonoBehaviour
    {
        #region Inspector
        [SerializeField]
        private ColorPresetButton sampleColorButton;
        #endregion

        /// <summary>
        /// Represents the array of <see cref="Color"/>s that this tray
        /// has.
        /// </summary>
        private Color[] colorPresets;
        /// <summary>
        /// Represents the <see cref="ColorPresetCustomizablePart"/> being handled
        /// by this tray.
        /// </summary>
        private ColorPresetCustomizablePart part;
        /// <summary>
        /// All color image buttons associated with this tray.
        /// </summary>
        private ColorPresetButton[] colorImages;

        private void Awake()
        {
            // The template is hidden so it never shows as a swatch itself; each clone is switched
            // back on after it is made.
            sampleColorButton.gameObject.SetActive(false);
        }

        public void Bind(ColorPresetCustomizablePart part)
        {
            this.part = part;
            // Takes a copy of the colors, whose count sets the number of buttons; for example, 4
            // colors give buttons bound to options 0 to 3.
            colorPresets = part.Colors.ToArray();
            DeleteImages();
            colorImages = new ColorPresetButton[colorPresets.Length];
            for (int i = 0; i < colorImages.Length; i++)
            {
                var button = Instantiate(
                    sampleColorButton,
                    sampleColorButton.transform.parent);
                button.gameObject.SetActive(true);
                // The loop index doubles as the option index, so a color's position in Colors is
                // the option its button applies.
                button.Bind(part, i, colorPresets[i]);
                colorImages[i] = button;
            }
        }

        private void DeleteImages()
        {
            if (colorImages != null)
            {
                foreach (var image in colorImages)
                {
                    if (image != null)
                    {
                        // Destroy takes effect only at the end of the frame, so old and new
                        // buttons coexist briefly; the null check skips buttons already destroyed
                        // elsewhere.
                        Destroy(image.gameObject);
                    }
                }
            }
            colorImages = null;
        }
    }
}

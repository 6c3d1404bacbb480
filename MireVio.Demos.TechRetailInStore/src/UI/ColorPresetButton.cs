/*
 * Works as one color swatch that stands for a single option of a CustomizablePart: a click asks
 * the part to apply that option, and the swatch's outline follows the part's selected option. Bind
 * links the swatch to its part and subscribes to onOptionChanged, and OnDestroy unsubscribes.
 * Every swatch on the part re-checks its own index on each change, so only the one matching
 * SelectedOption stays outlined.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Demos.TechRetailInStore.UI
{
    public class ColorPresetButton : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private Button button;
        private CustomizablePart part;
        private int optionIndex;

        /// <summary>
        /// Taken from this same GameObject in Awake and may be null; the highlight step is then
        /// skipped.
        /// </summary>
        private SelectionOutline selectionOutline;

        
        private void Awake()
        {
            selectionOutline = GetComponent<SelectionOutline>();
        }

        private void OnEnable()
        {
            button.onClick.AddListener(OnClick);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(OnClick);
        }

        private void OnDestroy()
        {
            // A destroyed swatch stops listening to its part.
            if (part != null)
            {
                part.onOptionChanged -= OnOptionChanged;
            }
        }

        public void Bind(CustomizablePart part, int optionIndex, Color color)
        {
            // Drops the old part's subscription first, so a rebound swatch does not keep reacting
            // to a part it no longer represents.
            if (this.part != null)
            {
                this.part.onOptionChanged -= OnOptionChanged;
            }
            this.part = part;
            this.optionIndex = optionIndex;
            this.image.color = color;
            this.name = "ColorPresetButton " + color.ToString();
            this.part.onOptionChanged += OnOptionChanged;
            // Syncs the outline to the part's current selection at once, without waiting for the
            // next change.
            OnOptionChanged();
        }

        private void OnClick()
        {
            part.ApplyOption(optionIndex);
        }

        private void OnOptionChanged()
        {
            if (selectionOutline != null)
            {
                // With optionIndex 2, the outline shows while SelectedOption is 2 and hides for
                // any other value.
                selectionOutline.SetVisible(part.SelectedOption == optionIndex);
            }
        }
    }
}

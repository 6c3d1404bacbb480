/*
 * Shows one customizable part as a labeled button, with a preview image when the part is a color
 * preset part. A click binds the tray to a color preset part so it lists that part's colors, then
 * raises onClicked. OnEnable and Click both call RegisterButtonClick, and the isListening flag
 * makes sure OnClick is added to the button's listeners once, until OnDisable removes it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Demos.TechRetailInStore.UI
{
    public class CustomizablePartButton : MonoBehaviour
    {
        #region Inspector
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image previewImage;
        [SerializeField]
        private ColorPresetTray tray;
        #endregion

        private CustomizablePart part;
        /// <summary>
        /// True while OnClick sits in the button's onClick list; it keeps repeated registration
        /// from adding the listener twice.
        /// </summary>
        private bool isListening;

        /// <summary>
        /// Fires when this in-game button is clicked.
        /// </summary>
        public event System.Action<CustomizablePartButton> onClicked;
        
        private void OnEnable()
        {
            RegisterButtonClick();
        }

        private void OnDisable()
        {
            UnregisterButtonClick();
        }

        public void Bind(CustomizablePart part)
        {
            this.part = part;

            string displayName;
            // The label uses the display name from an ExaminableGameObject on the part's own
            // GameObject, falling back to the GameObject's name.
            if (part.TryGetComponent<ExaminableGameObject>(out var examinable))
            {
                displayName = examinable.DisplayName;
            }
            else
            {
                displayName = part.name;
            }
            text.text = displayName;

            if (part is ColorPresetCustomizablePart colorPreset)
            {
                var sprite = colorPreset.PreviewSprite;
                previewImage.sprite = sprite;
                // The image is turned off when there is no sprite, so an empty image is not drawn.
                previewImage.enabled = sprite != null;
            }
            else
            {
                previewImage.sprite = null;
                previewImage.enabled = false;
            }
        }

        /// <summary>
        /// Manually triggers the button to be clicked.
        /// </summary>
        public void Click()
        {
            // An inactive or disabled button ignores the call and does nothing.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // While active, OnEnable has normally registered the listener already, so this returns
            // false and adds nothing.
            RegisterButtonClick();
            if (button != null)
            {
                // Runs every listener on the button exactly as a real press would, which includes
                // OnClick.
                button.onClick.Invoke();
            }
        }

        private void OnClick()
        {
            // A part that is not a color preset part leaves the tray showing the colors of
            // whichever preset part was bound last.
            if(part is ColorPresetCustomizablePart preset)
            {
                tray.Bind(preset);
            }

            onClicked?.Invoke(this);
        }

        /// <summary>
        /// Registers the click listener for the <see cref="Button"/> property.
        /// </summary>
        /// <returns>Returns whether or not the button was registered.</returns>
        private bool RegisterButtonClick()
        {
            if (!isListening)
            {
                isListening = true;
                button.onClick.AddListener(OnClick);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unregisters the click listener for the <see cref="Button"/> property.
        /// </summary>
        /// <returns>Returns whether or not the button was unregistered.</returns>
        private bool UnregisterButtonClick()
        {
            if (isListening)
            {
                isListening = false;
                button.onClick.RemoveListener(OnClick);
                return true;
            }
            return false;
        }
    }
}

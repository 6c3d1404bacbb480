using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Demos.TechRetailInStore.UI
{
    public class EnvironmentSwitcherButton : MonoBehaviour
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image previewImage;
        [SerializeField]
        private TextMeshProUGUI text;

        /// <summary>
        /// Fires when this in-game button is clicked.
        /// </summary>
        public event System.Action<EnvironmentSwitcherButton> onClicked;

        private EnvironmentSwitcher target;
        private string environmentName;
        private bool isListening;

        /// <summary>
        /// Represents the target switcher.
        /// </summary>
        public EnvironmentSwitcher Target
            => target;
        /// <summary>
        /// Represents the name of the environment this button will target.
        /// </summary>
        public string EnvironmentName
            => environmentName;

        private void OnEnable()
        {
            RegisterButtonClick();
        }

        private void OnDisable()
        {
            UnregisterButtonClick();
        }

        public void Bind(EnvironmentSwitcher target, string environmentName)
        {
            this.target = target;
            this.environmentName = environmentName;
            // The object name takes the environment name in parentheses, or no suffix when that
            // name is blank.
            this.name = "Environment Switcher Button" + (string.IsNullOrWhiteSpace(environmentName)
                ? ""
                : " (" + environmentName + ")");

            if (previewImage != null)
            {
                // GetEnvironment is called only when there is a target. The image stays unchanged
                // when no sprite is found, so it keeps the template's look.
                var previewSprite = target == null
                    ? null
                    : target.GetEnvironment(environmentName).previewSprite;

                if (previewSprite != null)
                {
                    previewImage.color = Color.white;
                    previewImage.sprite = previewSprite;
                }
            }

            if (text != null)
            {
                text.text = environmentName;
            }
        }

        /// <summary>
        /// Manually triggers the button to be clicked.
        /// </summary>
        public void Click()
        {
            // Inactive buttons ignore clicks made in code, the same as clicks made by the user.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Makes sure the listener is attached before invoking, in case OnEnable has not run
            // yet.
            RegisterButtonClick();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        private void OnClick()
        {
            // Requires Bind to have set a target; with no target this throws.
            target.SwitchToEnvironment(environmentName);
            onClicked?.Invoke(this);
        }

        /// <summary>
        /// Registers the click listener for the <see cref="Button"/> property.
        /// </summary>
        /// <returns>Returns whether or not the button was registered.</returns>
        private bool RegisterButtonClick()
        {
            // Keeps the listener from being added twice, because both OnEnable and Click call this
            // method.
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

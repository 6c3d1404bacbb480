using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI
{
    /// <summary>
    /// Represents a 'button group' that is bound to a <see cref="CustomizableGameObject"/>.
    /// This means that when a target is assigned for binding, this component will create
    /// a group of buttons that can control the target's customizable parts.
    /// </summary>
    public class CustomizableGameObjectButtonGroup :
        MonoBehaviour,
        IComponentBindable<CustomizableGameObject>
    {
        #region Inspector
        [Tooltip("Contains the UI to select colors for customizable parts.")]
        [SerializeField]
        private ColorPresetTray tray;
        [Tooltip("Represents a button that will be cloned for each of the target CustomizableGameObject's parts.\n\n" +
            "Each of the cloned buttons will be parented together under the sample's original parent, " +
            "and the sample button will be deactivated.")]
        [SerializeField]
        private CustomizablePartButton samplePartButton;
        #endregion

        private CustomizableGameObject target;
        private CustomizablePartButton[] buttons;

        public CustomizableGameObject BoundObject
            => target;

        private void Awake()
        {
            samplePartButton.gameObject.SetActive(false);
        }

        private void DeleteButtons()
        {
            if (buttons != null)
            {
                foreach(var button in buttons)
                {
                    if (button != null)
                    {
                        Destroy(button.gameObject);
                    }
                }
            }
            buttons = null;
        }

        public void Bind(CustomizableGameObject target)
        {
            this.target = target;
            DeleteButtons();
            // Assumes PartCount matches the number of parts enumerated; if enumeration yields
            // more, the array index goes out of range.
            buttons = new CustomizablePartButton[target.PartCount];
            var index = 0;
            foreach(var part in target)
            {
                var button = Instantiate(
                    samplePartButton,
                    samplePartButton.transform.parent);
                button.gameObject.SetActive(true);
                button.Bind(part);
                buttons[index] = button;
                index++;
            }
            // Selects the first part so that the tray shows its colors. A target with no parts
            // has none to select, and Click does nothing if the button is inactive.
            if (buttons.Length > 0)
            {
                buttons[0].Click();
            }
        }
    }
}

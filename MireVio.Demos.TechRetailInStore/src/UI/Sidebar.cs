/*
 * Drives a sidebar's visibility through an Animator bool and shows one menu per environment. Once
 * the environment button group has bound its buttons, each button's click activates the menu whose
 * key equals that button's environment name and hides all the others. The Animator parameter name
 * is hashed once in Awake and reused on every SetVisible call.
 */
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI {
    public class Sidebar : MonoBehaviour {
        [SerializeField]
        private Animator animator = null;
        [SerializeField, Space(20f)]
        private GameObject closeButtonArea = null;

        [SerializeField]
        private EnvironmentSwitcherButtonGroup buttonGroup = null;

        [SerializeField]
        private AnimatorParameters animatorParameters = AnimatorParameters.Default;

        [SerializeField]
        private SerializableDictionary<string, GameObject> menus = new SerializableDictionary<string, GameObject>();

        private void Awake() {
            // The hash must be computed before any SetVisible call, or SetVisible would pass an
            // unset parameter id.
            animatorParameters.CalculateHashes();
            // This subscription is paired with the removal in OnDestroy.
            buttonGroup.onAfterBind += OnAfterBind;
        }

        private void OnDestroy() {
            buttonGroup.onAfterBind -= OnAfterBind;
        }

        private void OnAfterBind() {
            for(int i = 0; i < buttonGroup.ButtonCount; i++) {
                // Each click passes the clicked button, so its own EnvironmentName selects the
                // menu.
                buttonGroup.GetButton(i).onClicked += (button) => ShowMenu(button.EnvironmentName);
            }
        }

        public void SetVisible(bool value) {
            animator.SetBool(animatorParameters.IsVisibleId, value);
        }

        private void ShowMenu(string environmentName) {
            foreach(var kvp in menus.Dictionary) {
                // Dictionary keys are unique, so at most one menu ends up active; a name with no
                // matching key hides every menu.
                bool active = kvp.Key == environmentName;
                GameObject menu = kvp.Value;
                // SetActive is called only when the state actually changes.
                if(menu.activeSelf != active) {
                    menu.SetActive(active);
                }
            }
        }

        public void InspectorSetVisible(bool value) => SetVisible(value);

        [System.Serializable]
        private struct AnimatorParameters {
            public string isVisible;
            private int isVisibleId;

            public static AnimatorParameters Default => new AnimatorParameters() {
                isVisible = "Is Visible"
            };

            public int IsVisibleId => isVisibleId;
            public void CalculateHashes() {
                // For example, the default name "Is Visible" is hashed here, and the resulting id
                // is what IsVisibleId returns afterwards.
                isVisibleId = Animator.StringToHash(isVisible);
            }
        }
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Demos.TechRetailInStore.UI
{
    /// <summary>
    /// Represents a button component that can be bound to a <see cref="ViewableGameObject"/>
    /// and set its view to one of its defined views.
    /// </summary>
    public class SetViewableViewButton : MonoBehaviour
    {
        #region Inspector
        [SerializeField]
        private Button button;
        [SerializeField]
        private TextMeshProUGUI text;
        #endregion

        private ViewableGameObject target;
        private string viewName;

        public ViewableGameObject Target
            => target;

        public string ViewName
            => viewName;

        /// <summary>
        /// Unity editor callback that fills in the button when the component is first added or
        /// reset.
        /// </summary>
        private void Reset()
        {
            button = GetComponent<Button>();
        }

        private void Awake()
        {
            if (button == null)
            {
                button = GetComponentInChildren<Button>();
            }
            if (text == null)
            {
                text = GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        private void OnEnable()
        {
            button.onClick.AddListener(OnClick);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(OnClick);
        }

        /// <summary>
        /// Binds a new view to this button.
        /// </summary>
        /// <param name="target">The viewable to bind.</param>
        /// <param name="viewName">The name of the view to set when pressed.</param>
        public void Bind(ViewableGameObject target, string viewName)
        {
            this.target = target;
            this.viewName = viewName;
            this.text.text = viewName;
            var image = button.image;
            // Without a preview sprite the button keeps its existing image and color.
            var sprite = target.GetPreviewSprite(viewName);
            if (image != null && sprite != null)
            {
                image.color = Color.white;
                image.sprite = sprite;
            }
        }

        /// <summary>
        /// Method called when this button is clicked.
        /// </summary>
        public void OnClick()
        {
            // Needs HologramCamera.Instance and a bound target; SetView throws if the view name is
            // unknown.
            var camera = HologramCamera.Instance.transform;
            target.SetView(camera, viewName);
        }
    }
}

/*
 * Describes an object for display with a name, a description and a preview sprite, and links to
 * further examinable objects that give more specific detail, forming a tree set in the inspector.
 */
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    [SelectionBase]
    public class ExaminableGameObject : MonoBehaviour
    {
        [SerializeField]
        private string displayName;

        [TextArea(5, 8)]
        [SerializeField]
        private string description;

        [SerializeField]
        private Sprite previewSprite;

        [Header("More-Specific Information:")]
        [SerializeField]
        private ExaminableGameObject[] children = new ExaminableGameObject[0];

        public string DisplayName => displayName;
        public string Description => description;
        public Sprite PreviewSprite => previewSprite;

        public int ChildCount => children.Length;

        /// <summary>
        /// Index must be below ChildCount.
        /// </summary>
        public ExaminableGameObject GetChild(int index) => children[index];
    }
}

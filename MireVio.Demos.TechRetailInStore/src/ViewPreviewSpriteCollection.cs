using System.Collections.Generic;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    /// <summary>
    /// A reference to a scriptable object containing a collection of
    /// <see cref="Sprite"/>s, where each individual Sprite represents a
    /// <see cref="ViewableGameObject"/> "view preview" image.
    /// </summary>
    [CreateAssetMenu(menuName = "MireVio/Demos/View Preview Sprite Collection")]
    public class ViewPreviewSpriteCollection : ScriptableObject
    {
        public Sprite GetPreviewSprite(string viewName)
        {
            // Throws if viewName is null, because dictionary lookup rejects null keys; a missing
            // name returns null instead.
            if (previewSprites.Dictionary.TryGetValue(viewName, out var sprite))
            {
                return sprite;
            }
            return null;
        }

        [SerializeField]
        private SerializableDictionary<string, Sprite> previewSprites =
            new SerializableDictionary<string, Sprite>();
    }
}

/*
 * Provides a part whose options are preset colours, each applied to chosen material slots on one
 * or more renderers. CustomizablePart.ApplyOption checks the index and calls OnApplyOption, which
 * records the selection and passes the colour to TrySetColor on each target. An optional callback
 * can replace the direct colour assignment, for example to animate the change. The preset list can
 * be replaced through SetColors only outside play mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace MireVio.Demos.TechRetailInStore
{
    public class ColorPresetCustomizablePart : CustomizablePart
    {
        [Serializable]
        public struct RuntimeTargetMaterial
        {
            /// <summary>
            /// One list shared by every target of every part and cleared before each use, so
            /// reading materials allocates no new list per call.
            /// </summary>
            private static readonly Lazy<List<Material>> MaterialBuffer = new Lazy<List<Material>>();

            public Renderer renderer;
            [Min(0)]
            public int materialIndex;

            public bool TrySetColor(Color color, Action<Material, Color, Color> setColorCallback = null)
            {
                if (renderer == null)
                    return false;

                var materials = MaterialBuffer.Value;
                materials.Clear();
                renderer.GetMaterials(materials);

                // An index out of range on this renderer logs an error and reports failure; with 2
                // materials only 0 and 1 pass.
                if (materialIndex < 0 || materialIndex >= materials.Count)
                {
                    Debug.LogError($"Unable to change material at index {materialIndex}: The index must be in range [0, {materials.Count}), based on the number of materials on the renderer ({renderer.name})");
                    return false;
                }
                else
                {
                    // Without a callback the colour is set at once; with one, the callback gets
                    // the material, its current colour and the new colour and decides how to apply
                    // it.
                    if (setColorCallback == null)
                    {
                        materials[materialIndex].color = color;
                    }
                    else
                    {
                        setColorCallback(materials[materialIndex], materials[materialIndex].color, color);
                    }
                    return true;
                }
            }
        }

        [SerializeField]
        private Sprite previewSprite;
        [SerializeField]
        private Color[] presetColors = new Color[]
        {
            new Color(1f, 1f, 1f, 1f)
        };
        [Space(20)]
        [SerializeField]
        private RuntimeTargetMaterial[] targets = new RuntimeTargetMaterial[0];
        [SerializeField]
        private int defaultOption = 0;

        /// <summary>
        /// Stays -1 until the first ApplyOption, so SelectedOption reports no selection before
        /// then.
        /// </summary>
        private int selectedOption = -1;

        private Action<Material, Color, Color> setColorCallback;

        public Sprite PreviewSprite => previewSprite;

        public override int OptionCount => presetColors.Length;
        public override int SelectedOption => selectedOption;
        public override int DefaultOption => defaultOption;

        public IEnumerable<Color> Colors
        {
            get
            {
                for (int i = 0; i < presetColors.Length; i++)
                    yield return presetColors[i];
            }
        }

        public Color GetColor(int index) => presetColors[index];

        public IEnumerable<RuntimeTargetMaterial> Targets
        {
            get
            {
                for (int i = 0; i < targets.Length; i++)
                    yield return targets[i];
            }
        }

        public Action<Material, Color, Color> SetColorCallback
        {
            get => setColorCallback;
            set
            {
                setColorCallback = value;
            }
        }

        private void OnValidate()
        {
            // Keeps the default a valid index: with 3 presets a default of 5 becomes 2, and with
            // none it becomes 0.
            defaultOption = Mathf.Clamp(defaultOption, 0, Mathf.Max(0, presetColors.Length - 1));
        }

        protected override void OnApplyOption(int option)
        {
            selectedOption = option;
            var color = presetColors[option];
            // A failed target is skipped; the remaining targets still get the colour and the
            // selection is kept.
            foreach (var target in targets)
            {
                target.TrySetColor(color, setColorCallback);
            }
        }

        public void SetColors(IEnumerable<Color> colors)
        {
            if (Application.IsPlaying(gameObject))
            {
                throw new InvalidOperationException("Cannot change customizable options while in playmode!");
            }

            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }

            // An array is stored as given without copying; any other sequence is copied into a new
            // array.
            this.presetColors = colors as Color[] ?? colors.ToArray();
        }
    }
}

/*
 * While enabled, gives every color-preset part of the target a callback that tweens its material
 * to the new color over easeDuration. On disable it removes only callbacks that are still this
 * one, leaving any other callback assigned meanwhile.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    public class CustomizableObjectDoTweenEnabler : MonoBehaviour
    {
        [Min(0)]
        [SerializeField]
        private float easeDuration = 0.5f;
        [SerializeField]
        private CustomizableGameObject target;

        private void OnEnable()
        {
            foreach (ColorPresetCustomizablePart p in target.Where(p => p is ColorPresetCustomizablePart))
            {
                p.SetColorCallback = AnimatedSetColor;
            }
        }

        private void OnDisable()
        {
            foreach (ColorPresetCustomizablePart p in target.Where(p => p is ColorPresetCustomizablePart))
            {
                if (p.SetColorCallback == AnimatedSetColor)
                {
                    p.SetColorCallback = null;
                }
            }
        }

        private void AnimatedSetColor(Material material, Color previous, Color next)
        {
            // DOColor starts from the material's current color, so the previous color isn't read.
            material.DOColor(next, easeDuration).SetEase(Ease.InOutQuad);
        }
    }
}

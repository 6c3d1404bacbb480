/*
 * Cycles one customizable part through its options at a fixed interval, starting a loop on each
 * enable that runs while the component stays active and enabled.
 */
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    public class AutomaticCustomizablePartCycler : MonoBehaviour
    {
        [Min(0.01f)]
        [SerializeField]
        private float delayInterval = 1.0f;

        [SerializeField]
        private CustomizablePart part;

        private void OnEnable()
        {
            StartCoroutine(UpdateCoroutine());
        }

        private System.Collections.IEnumerator UpdateCoroutine()
        {
            while (isActiveAndEnabled)
            {
                int option = part.SelectedOption + 1;
                // Wraps around: with 3 options, selected 2 gives 3, which resets to 0.
                if (option >= part.OptionCount)
                {
                    option = 0;
                }
                part.ApplyOption(option);
                yield return new WaitForSeconds(delayInterval);
            }
        }
    }
}

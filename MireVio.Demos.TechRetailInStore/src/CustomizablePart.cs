/*
 * Base for a part with a fixed number of options: subclasses report the count and current
 * selection and apply an option, while ApplyOption checks the range and then raises a static event
 * for any part followed by this part's own event.
 */
using System;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    public abstract class CustomizablePart : MonoBehaviour
    {
        public abstract int OptionCount { get; }
        public abstract int SelectedOption { get; }

        public virtual int DefaultOption => 0;

        public event Action onOptionChanged;

        internal static event Action<CustomizablePart> onAnyOptionChanged;

        public void ApplyOption(int option)
        {
            if (option < 0 || option >= OptionCount)
            {
                throw new ArgumentOutOfRangeException(nameof(option), option, $"{nameof(option)} must be in range [0, {OptionCount})!");
            }

            // Exceptions from the subclass or a listener are logged, not rethrown.
            try
            {
                OnApplyOption(option);
                
                onAnyOptionChanged?.Invoke(this);
                onOptionChanged?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected abstract void OnApplyOption(int option);
    }
}

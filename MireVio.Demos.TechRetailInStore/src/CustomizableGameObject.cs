/*
 * Groups customizable parts into one object whose combined selection is a ConfigurationId, one
 * option index per part in array order. Reading ActiveConfiguration collects each part's selected
 * option; setting it applies the differing options and raises onActiveConfigurationChanged once.
 * Changes made directly on a part reach this object through the static
 * CustomizablePart.onAnyOptionChanged, which is subscribed while enabled and filtered to this
 * object's parts. GetAllCombinations enumerates every option combination and ApplyAllCombinations
 * applies each before yielding it. Querying or changing the configuration throws outside play
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    [SelectionBase]
    public class CustomizableGameObject : MonoBehaviour, IEnumerable<CustomizablePart>, IConfigQRCodeCollection
    {
        /// <summary>
        /// Held as a plain Object and checked against the interface on each call, so an unassigned
        /// or non-matching reference yields null.
        /// </summary>
        [SerializeField]
        private UnityEngine.Object qrCodeCollection;

        [SerializeField]
        internal CustomizablePart[] parts = new CustomizablePart[0];

        public Texture2D GetQRCode(ConfigurationId id, int textureSize)
        {
            if (qrCodeCollection != null && qrCodeCollection is IConfigQRCodeCollection code)
            {
                return code.GetQRCode(id, textureSize);
            }
            else
            {
                return null;
            }
        }

        public event Action<ConfigurationId> onActiveConfigurationChanged;

        public int PartCount => parts.Length;
        public CustomizablePart this[int partIndex] => parts[partIndex];

        public ConfigurationId ActiveConfiguration
        {
            get
            {
                ValidateIsInPlaymode();

                int[] order = new int[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    order[i] = parts[i].SelectedOption;
                }

                // Parts selected 1, 0 and 2 give the id "1-0-2".
                return new ConfigurationId(order);
            }
            set
            {
                ValidateIsInPlaymode();

                // ensure nothing happens if the provided stringValue isn't valid
                if (!value.IsValid)
                {
                    throw new ArgumentException($"Unable to set {nameof(ActiveConfiguration)}: The id provided was invalid.", nameof(value));
                }
                else if (value.Length != parts.Length)
                {
                    throw new InvalidOperationException($"Unable to set {nameof(ActiveConfiguration)}: The id length must match the number of CustomizableParts in this object!");
                }

                try
                {
                    // Unsubscribed while applying, so each part's change does not raise its own
                    // configuration event; one event is raised after the loop with the requested
                    // id.
                    CustomizablePart.onAnyOptionChanged -= OnOptionChanged;

                    for (int i = 0; i < parts.Length; i++)
                    {
                        // Parts already on the requested option are skipped, so they raise no
                        // events.
                        if (parts[i].SelectedOption != value[i])
                        {
                            parts[i].ApplyOption(value[i]);
                        }
                    }
                }
                finally
                {
                    // Resubscribes only when enabled, matching OnDisable having removed the
                    // handler; the finally block restores it even if applying throws.
                    if (isActiveAndEnabled)
                    {
                        CustomizablePart.onAnyOptionChanged += OnOptionChanged;
                    }
                }

                onActiveConfigurationChanged?.Invoke(value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public IEnumerator<CustomizablePart> GetEnumerator()
        {
            foreach (var part in parts)
                yield return part;
        }

        private void Awake()
        {
            // Remove any null references.
            parts = parts.Where(p => p != null).ToArray();

            // Defaults are applied before the handler is added below, so startup raises no
            // configuration events from this object.
            foreach (var part in parts)
            {
                part.ApplyOption(part.DefaultOption);
            }

            // Ensure no double hookup of event handler if this script is disabled and re-enabled randomly for some reason
            CustomizablePart.onAnyOptionChanged -= OnOptionChanged;
            CustomizablePart.onAnyOptionChanged += OnOptionChanged;
        }

        private void OnEnable()
        {
            // Ensure no double hookup of event handler if this script is disabled and re-enabled randomly for some reason
            CustomizablePart.onAnyOptionChanged -= OnOptionChanged;
            CustomizablePart.onAnyOptionChanged += OnOptionChanged;
        }

        private void OnDisable()
        {
            // No need to be listening for events anymore.
            CustomizablePart.onAnyOptionChanged -= OnOptionChanged;
        }

        private void ValidateIsInPlaymode()
        {
            if (!Application.IsPlaying(gameObject))
            {
                throw new InvalidOperationException($"{nameof(CustomizableGameObject)}s must be in playmode to be dynamically changed or queried.");
            }
        }

        private void OnOptionChanged(CustomizablePart part)
        {
            // Listens to every part in the scene, so changes to parts of other objects are skipped.
            if (parts.Contains(part))
            {
                onActiveConfigurationChanged?.Invoke(ActiveConfiguration);
            }
        }

        /// <summary>
        /// Treats the id as a mixed-radix number with the first part as the lowest digit: with
        /// option counts [3, 2], id [2, 1] gives 2 + 1 × 3 = 5.
        /// </summary>
        private int ConfigurationIdToIndex(ConfigurationId id)
        {
            int sum = 0;
            int dimensionalStepSize = 1;
            for (int i = 0; i < id.Length; i++)
            {
                sum += dimensionalStepSize * id[i];
                dimensionalStepSize *= parts[i].OptionCount;
            }
            return sum;
        }

        /// <summary>
        /// Product of all option counts; 1 when there are no parts.
        /// </summary>
        public int GetCombinationCount()
        {
            int total = 1;
            foreach (var part in parts)
                total *= part.OptionCount;
            return total;
        }

        public IEnumerable<ConfigurationId> GetAllCombinations()
        {
            ValidateIsInPlaymode();

            var counts = new int[parts.Length];
            for (int i = 0; i < counts.Length; i++)
                counts[i] = parts[i].OptionCount;

            // Each id gets its own copy, because the inner enumerator mutates and re-yields one
            // array.
            foreach (var combination in GetAllCombinations(counts))
                yield return new ConfigurationId((int[])combination.Clone());
        }

        /// <summary>
        /// Lazy: each configuration is applied only when the caller advances to it, so code between
        /// steps sees that configuration active.
        /// </summary>
        public IEnumerable<ConfigurationId> ApplyAllCombinations()
        {
            foreach (var id in GetAllCombinations())
            {
                this.ActiveConfiguration = id;
                yield return id;
            }
        }

        /// <summary>
        /// Counts like an odometer with index 0 changing fastest: counts [2, 2] yields [0,0],
        /// [1,0], [0,1], [1,1]. Every yield is the same array, updated in place after the caller
        /// resumes. No parts yields nothing.
        /// </summary>
        internal static IEnumerable<int[]> GetAllCombinations(int[] counts)
        {
            if (counts == null)
            {
                throw new ArgumentNullException(nameof(counts));
            }
            else if (counts.Length == 0)
            {
                yield break;
            }

            int[] indices = new int[counts.Length];
            while (true)
            {
                yield return indices;

                // Whenever one iteration complete, "carry the one" amongst indices, so the next iteration after
                // will have a different order
                bool carryTheOne = false;
                // When a digit reaches its count it and all lower digits reset to zero and the
                // next digit is tried; if none can advance, every combination has been produced.
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i]++;
                    if (indices[i] < counts[i])
                    {
                        carryTheOne = true;
                        break;
                    }
                    else
                    {
                        // Reset indices behind back to zero
                        for (int j = 0; j <= i; j++)
                            indices[j] = 0;
                    }
                }

                // end algorithm if last iteration had no carry the ones
                if (!carryTheOne)
                    yield break;
            }
        }
    }
}

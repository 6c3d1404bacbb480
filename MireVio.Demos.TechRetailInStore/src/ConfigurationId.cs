/*
 * Identifies one configuration as a list of option indices, one per part, kept both as an int
 * array and as a separator-joined string such as "2-0-1". Only the string is serialized; after
 * deserialization the setter reparses it to rebuild the array. Construction from an array builds
 * the string, while Parse and TryParse keep the given string and derive the array from it.
 * Equality and hashing use the string alone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;

namespace MireVio.Demos.TechRetailInStore
{
    [Serializable]
    public struct ConfigurationId : ISerializationCallbackReceiver
    {
        public const char SeparatorCharacter = '-';
        /// <summary>
        /// One builder shared by all ids and cleared before each use.
        /// </summary>
        private static readonly Lazy<StringBuilder> Sb = new Lazy<StringBuilder>(() => new StringBuilder(64));

        [SerializeField]
        private string stringValue;
        private int[] arrayValue;

        /// <summary>
        /// False for default ids and for ids built from a null or empty array, whose string stays
        /// null.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(stringValue);
        /// <summary>
        /// Zero when no array has been built.
        /// </summary>
        public int Length => arrayValue?.Length ?? 0;

        public int this[int partIndex] => arrayValue[partIndex];

        public string StringValue
        {
            get => stringValue;
            set
            {
                if (TryParseToArray(value, out var newArrayValue))
                {
                    stringValue = value;
                    arrayValue = newArrayValue;
                }
                else
                {
                    throw new FormatException($"Failed to parse ConfigurationId from \"{value}\"!");
                }
            }
        }

        public ConfigurationId(int[] arrayValue)
        {
            stringValue = null;
            this.arrayValue = arrayValue;

            if (arrayValue != null && arrayValue.Length > 0)
            {
                // For [2, 0, 1] the string becomes "2-0-1".
                stringValue = GenerateStringFromArray();
            }
        }

        public void OnBeforeSerialize()
        {
            
        }

        public void OnAfterDeserialize()
        {
            // Goes through the setter so the unserialized array is rebuilt; a string that fails to
            // parse throws FormatException.
            StringValue = stringValue;
        }

        private string GenerateStringFromArray()
        {
            if (arrayValue == null || arrayValue.Length == 0)
                return "";

            var sb = Sb.Value;
            sb.Clear();

            int last = arrayValue.Length - 1;

            for (int i = 0; i < last; i++)
            {
                sb.Append(arrayValue[i].ToString());
                sb.Append(SeparatorCharacter);
            }

            // The last value is appended without a trailing separator.
            sb.Append(arrayValue[last]);
            return sb.ToString();
        }

        public override string ToString()
        {
            return stringValue;
        }

        /// <summary>
        /// Compares strings, not arrays, so "01-2" and "1-2" are unequal though both parse to [1,
        /// 2].
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is ConfigurationId other)
            {
                return this.stringValue == other.stringValue;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return stringValue?.GetHashCode() ?? 0;
        }

        public static bool operator==(ConfigurationId lhs, ConfigurationId rhs) => lhs.Equals(rhs);
        public static bool operator!=(ConfigurationId lhs, ConfigurationId rhs) => !(lhs == rhs);

        /// <summary>
        /// Scans once, closing a digit run at each separator and at the end: "12-3" gives [12, 3].
        /// A leading or trailing separator adds nothing, so "-1-" gives [1], and an empty string
        /// gives an empty array. Two separators in a row or any other character fail. A run too
        /// large for an int makes int.Parse throw instead of returning false.
        /// </summary>
        private static bool TryParseToArray(string value, out int[] array)
        {
            array = null;

            int magStart = 0;
            bool lastIsDigit = false;
            bool lastIsSeparator = false;
            var digits = new List<int>();

            for (int i = 0; i < value.Length; ++i)
            {
                bool isDigit = char.IsDigit(value[i]);
                bool isSeparator = value[i] == SeparatorCharacter;

                // fail to parse if double separators are encounterd
                if (isSeparator && lastIsSeparator)
                {
                    return false;
                }

                if (isDigit)
                {
                    if (!lastIsDigit)
                    {
                        magStart = i;
                    }
                }
                else
                {
                    if (isSeparator)
                    {
                        int magLen = i - magStart;
                        if (lastIsDigit && magLen > 0)
                        {
                            digits.Add(int.Parse(value.Substring(magStart, magLen)));
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                lastIsDigit = isDigit;
                lastIsSeparator = isSeparator;
            }

            if (lastIsDigit)
            {
                digits.Add(int.Parse(value.Substring(magStart)));
            }

            array = digits.ToArray();
            return true;
        }

        /// <summary>
        /// Keeps the input string exactly, so ToString returns it unchanged.
        /// </summary>
        public static ConfigurationId Parse(string value)
        {
            var result = new ConfigurationId
            {
                stringValue = value,
                arrayValue = null
            };

            if (!TryParseToArray(result.stringValue, out result.arrayValue))
            {
                throw new FormatException($"Failed to parse ConfigurationId from \"{result.stringValue}\"!");
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// On failure the id is default, which IsValid reports as invalid.
        /// </summary>
        public static bool TryParse(string value, out ConfigurationId id)
        {
            if (TryParseToArray(value, out var arr))
            {
                id = new ConfigurationId()
                {
                    stringValue = value,
                    arrayValue = arr
                };
                return true;
            }
            else
            {
                id = default;
                return false;
            }
        }
    }
}

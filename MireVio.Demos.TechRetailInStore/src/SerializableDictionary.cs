/*
 * Wraps a Dictionary so Unity can serialize it, by mirroring its entries into a serialized list of
 * key-value structs. Before serialization the list is rebuilt from the dictionary, and after
 * deserialization the dictionary is rebuilt from the list. While the list holds duplicate keys,
 * list rebuilding is suspended so entries in the list are not lost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    [System.Serializable]
    public class SerializableDictionary<K, V> : ISerializationCallbackReceiver
    {
        [SerializeField] 
        private List<KeyValuePair> list;
        [SerializeField] 
        private bool hasDuplicateKeys;

        [NonSerialized]
        private Dictionary<K, V> dictionary;

        public Dictionary<K, V> Dictionary
        {
            get => dictionary;
            // Assigning replaces the live dictionary and rewrites the list, unless duplicates
            // suspend that.
            set
            {
                dictionary = value;
                UpdateListFromDictionary();
            }
        }
        
        public SerializableDictionary()
        {
            this.list = new List<KeyValuePair>();
            this.dictionary = new Dictionary<K, V>();
        }

        public SerializableDictionary(int capacity)
        {
            this.list = new List<KeyValuePair>();
            this.dictionary = new Dictionary<K, V>(capacity);
        }

        public SerializableDictionary(SerializableDictionary<K, V> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // The Dictionary setter below fills the list from a copy of the source's entries.
            this.list = new List<KeyValuePair>(source.list.Capacity);
            Dictionary = new Dictionary<K, V>(source.dictionary);
        }

        public SerializableDictionary(IDictionary<K, V> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            this.list = new List<KeyValuePair>();
            this.Dictionary = new Dictionary<K, V>(source);
        }

        private bool UpdateListFromDictionary()
        {
            // Returns false and leaves the list untouched, so duplicate entries in the list are
            // kept rather than collapsed to the dictionary's single key.
            if (hasDuplicateKeys)
            {
                return false;
            }
            list.Clear();
            foreach (KeyValuePair<K, V> kvp in dictionary)
            {
                list.Add(new KeyValuePair(kvp.Key, kvp.Value));
            }
            return true;
        }

        private void UpdateDictionaryFromList()
        {
            int n = list.Count;
            bool foundDuplicates = false;
            K duplicateKey = default;
            dictionary.Clear();
            // The first entry for a key wins: [(a, 1), (a, 2)] gives {a: 1} and sets
            // hasDuplicateKeys.
            for (int i = 0; i < n; i++)
            {
                K key = list[i].key;
                if (dictionary.ContainsKey(key))
                {
                    duplicateKey = key;
                    foundDuplicates = true;
                }
                else
                {
                    dictionary.Add(key, list[i].value);
                }
            }
            // Warns only when duplicates were already flagged from the previous pass, so the first
            // detection is silent.
            if (foundDuplicates && hasDuplicateKeys)
            {
                Debug.LogWarning("One or more duplicate key(s) found! (Last one was " + duplicateKey + ")");
            }
            hasDuplicateKeys = foundDuplicates;
        }

        public void OnBeforeSerialize()
        {
            UpdateListFromDictionary();
        }

        public void OnAfterDeserialize()
        {
            UpdateDictionaryFromList();
        }
        
        public override int GetHashCode()
        {
            return dictionary?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Compares the wrapped dictionaries by Dictionary.Equals, which is reference equality, so
        /// two wrappers with equal contents but separate dictionaries are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherAsSerializableDictionary = obj as SerializableDictionary<K, V>;
            if ((object)otherAsSerializableDictionary != null)
            {
                return otherAsSerializableDictionary.dictionary.Equals(this.dictionary);
            }
            var otherAsDictionary = obj as Dictionary<K, V>;
            if (otherAsDictionary != null)
            {
                return otherAsDictionary.Equals(this.dictionary);
            }

            return false;
        }

        public static bool operator ==(SerializableDictionary<K, V> left, SerializableDictionary<K, V> right)
        {
            // Two nulls are equal; otherwise defers to Equals on the left operand.
            return ((object)left == null && (object)right == null) || ((object)left != null && left.Equals(right));
        }

        public static bool operator !=(SerializableDictionary<K, V> left, SerializableDictionary<K, V> right)
        {
            // The exact negation of ==, including the null cases.
            return ((object)left == null && (object)right != null) || ((object)left != null && !left.Equals(right));
        }
        
        [System.Serializable]
        public struct KeyValuePair
        {
            public K key;
            public V value;
            
            public KeyValuePair(K key, V value)
            {
                this.key = key;
                this.value = value;
            }
        }
        
        /// <summary>
        /// Converting from a Dictionary copies its entries into a new wrapper.
        /// </summary>
        public static implicit operator SerializableDictionary<K, V>(Dictionary<K, V> source) => new SerializableDictionary<K, V>((IDictionary<K, V>)source);
        /// <summary>
        /// Converting back returns the live dictionary, not a copy, so edits through it change the
        /// wrapper.
        /// </summary>
        public static implicit operator Dictionary<K, V>(SerializableDictionary<K, V> source) => source.Dictionary;
    }
}

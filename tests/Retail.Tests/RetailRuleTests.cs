/*
 * Checks the rules the retail types keep. Configuration ids parse and compare by their text,
 * combinations count up in a fixed order, and a product's active configuration refuses bad ids.
 * The serializable dictionary rebuilds from its list, and an outline group shows one outline at a
 * time. Products come from the Product helper, which activates its root only after its parts are
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MireVio.Demos.TechRetailInStore;
using MireVio.Demos.TechRetailInStore.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Retail.Tests
{
    /// <summary>The rules the retail jobs rest on.</summary>
    public class RetailRuleTests : Scene
    {
        [Fact]
        public void ConfigurationIdParsesDigitsBetweenSingleSeparatorsAndComparesStrings()
        {
            // Leading and trailing dashes are accepted, so "-3-14-" holds the two numbers 3 and
            // 14.
            var id = ConfigurationId.Parse("-3-14-");
            Assert.Equal(new[] { 3, 14 }, Enumerable.Range(0, id.Length).Select(i => id[i]));
            Assert.Equal(new ConfigurationId(new[] { 2, 0, 1 }), ConfigurationId.Parse("2-0-1"));
            // Both ids hold the numbers 1 and 2, yet they differ, so equality goes by the text and
            // not by the numbers.
            Assert.NotEqual(ConfigurationId.Parse("1-2"), ConfigurationId.Parse("01-2"));
            Assert.False(default(ConfigurationId).IsValid);
            foreach (var bad in new[] { "1--2", "1-a", "1 2", "-1+2" })
            {
                Assert.False(ConfigurationId.TryParse(bad, out _));
                Assert.Throws<FormatException>(() => ConfigurationId.Parse(bad));
            }
            // A rejected string leaves the id as it was, text and length alike.
            Assert.Throws<FormatException>(() => id.StringValue = "4--5");
            Assert.Equal("-3-14-", id.StringValue);
            Assert.Equal(2, id.Length);
        }

        /// <summary>
        /// Each count becomes one part whose options are that many colours, so Product(2, 3) has
        /// parts with 2 and 3 options.
        /// </summary>
        private static CustomizableGameObject Product(params int[] optionCounts)
        {
            var root = Go("Product");
            var parts = optionCounts.Select(n => (CustomizablePart)RetailJobTests.Part(root, "Part", new Color[n])).ToArray();
            var product = Add<CustomizableGameObject>(root, "parts", parts);
            root.SetActive(true);
            return product;
        }

        [Fact]
        public void CombinationsCountUpWithTheFirstPartFastest()
        {
            var product = Product(2, 3);
            // The count is the product of the option counts: 2 × 3 = 6.
            Assert.Equal(6, product.GetCombinationCount());
            // Part 0 runs through 0 and 1 before part 1 steps up, like an odometer whose lowest
            // digit comes first.
            Assert.Equal(new[] { "0-0", "1-0", "0-1", "1-1", "0-2", "1-2" }, product.GetAllCombinations().Select(c => c.StringValue));
        }

        [Fact]
        public void ActiveConfigurationRejectsAWrongLengthOrInvalidIdAndKeepsTheParts()
        {
            var product = Product(2, 2, 2);
            // A two-number id on a three-part product throws InvalidOperationException, while the
            // invalid default id throws ArgumentException.
            Assert.Throws<InvalidOperationException>(() => product.ActiveConfiguration = ConfigurationId.Parse("1-1"));
            Assert.Throws<ArgumentException>(() => product.ActiveConfiguration = default);
            Assert.Equal("0-0-0", product.ActiveConfiguration.StringValue);
        }

        [Fact]
        public void SerializableDictionaryKeepsTheFirstOfDuplicateKeysAndLeavesTheListAlone()
        {
            var dictionary = new SerializableDictionary<string, int>();
            var list = new List<SerializableDictionary<string, int>.KeyValuePair> { new("a", 1), new("b", 2), new("a", 3) };
            Set(dictionary, "list", list);
            // For the duplicate key "a", the first value 1 is kept and the later 3 is dropped.
            dictionary.OnAfterDeserialize();
            dictionary.Dictionary = new Dictionary<string, int> { ["c"] = 4 };
            dictionary.OnBeforeSerialize();
            // While the list still holds a duplicate key, serializing leaves it untouched, so the
            // later read brings back a and b and not c.
            Assert.Equal(3, list.Count);
            dictionary.OnAfterDeserialize();
            Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }, dictionary.Dictionary);

            // Once the duplicate is gone, serializing writes the dictionary over the list, leaving
            // only "c".
            list.RemoveAt(2);
            dictionary.OnAfterDeserialize();
            dictionary.Dictionary = new Dictionary<string, int> { ["c"] = 4 };
            dictionary.OnBeforeSerialize();
            Assert.Equal("c", list.Single().key);
        }

        [Fact]
        public void AnOutlineGroupShowsOneOutlineAtATime()
        {
            var root = Go("Bar");
            var group = Add<SelectionOutlineGroup>(root);
            var buttons = Enumerable.Range(0, 3).Select(i => Button(root, "Button " + i)).ToArray();
            foreach (var b in buttons) Outline(b);
            root.SetActive(true);
            var outlines = buttons.Select(b => b.GetComponent<SelectionOutline>()).ToArray();

            outlines[0].Show();
            // Clicking the third button hides the outline shown on the first.
            Player.Click(buttons[2]);
            Assert.Equal(new[] { false, false, true }, buttons.Select(Outlined));
            // Setting the function applies it at once, showing only the outline it accepts.
            group.SetAutoUpdateFunction(o => o == outlines[1]);
            Assert.Equal(new[] { false, true, false }, buttons.Select(Outlined));
            outlines[1].Hide();
            Assert.DoesNotContain(true, buttons.Select(Outlined));
        }
    }
}

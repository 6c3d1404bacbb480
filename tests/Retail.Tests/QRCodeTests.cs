/*
 * Builds small scenes with the Scene base's Go, Add and Set helpers and checks three QR code jobs.
 * A QR image follows the product's active configuration. Capturing every configuration writes one
 * PNG each and records one dictionary per run. An over-long permalink yields no texture. Product
 * makes a customizable object whose parts each colour their own renderer, and Code encodes text
 * directly so sprites can be compared pixel by pixel. The capture test changes the working
 * directory, so it must restore it and delete its temporary folder even when an assertion fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MireVio;
using MireVio.Blocks;
using MireVio.Demos.TechRetailInStore;
using MireVio.Demos.TechRetailInStore.Controls;
using MireVio.Demos.TechRetailInStore.QRCodes;
using MireVio.Demos.TechRetailInStore.QRCodes.UI;
using MireVio.Demos.TechRetailInStore.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Retail.Tests
{
    /// <summary>The QR code jobs of MireVio.Demos.TechRetailInStore.QRCodes: the active configuration's code and capture.</summary>
    public class QRCodeTests : Scene
    {
        /// <summary>
        /// Creates one part per entry of optionCounts, named "Part i". An entry n gives n red
        /// presets, where option o has red 1/(o+1), so a count of 3 yields red 1, 0.5 and 0.333.
        /// codes is assigned to qrCodeCollection and may be null.
        /// </summary>
        private static CustomizableGameObject Product(GameObject root, BlocksHologramDictionary codes, params int[] optionCounts)
        {
            // Each part colours its own renderer, a different red per option.
            var parts = optionCounts.Select((n, i) =>
            {
                var renderer = Add<MeshRenderer>(Go("Part " + i, root));
                // Each renderer gets its own new material, so the colour one part writes can be
                // read back through Mat without touching another part.
                renderer.sharedMaterials = new[] { new Material() };
                var part = RetailJobTests.Part(renderer.gameObject, "Colour", Enumerable.Range(0, n).Select(o => new Color(1f / (o + 1), 0, 0)).ToArray());
                Set(part, "targets", new[] { new ColorPresetCustomizablePart.RuntimeTargetMaterial { renderer = renderer } });
                return (CustomizablePart)part;
            }).ToArray();
            return Add<CustomizableGameObject>(root, "parts", parts, "qrCodeCollection", codes);
        }

        /// <summary>
        /// Encodes alphanumerically at size 256 and asserts the encoder returns 0 before reading
        /// the pixels, so a failed encode stops the test here rather than at a later comparison.
        /// </summary>
        private static Color32[] Code(string text)
        {
            Assert.Equal(0, QRCodeEncodeController.Encode(text, QRCodeEncodeController.CodeMode.Alphanumerical, 256, out var texture));
            return texture.GetPixels32();
        }

        [Fact]
        public void QRImageShowsTheActiveConfigurationsCodeAndHidesWithoutOne()
        {
            // Only configurations "0" and "1" get permalinks. Option 2 of the single part
            // therefore gives a configuration with no code.
            var codes = ScriptableObject.CreateInstance<BlocksHologramDictionary>();
            codes.Add(ConfigurationId.Parse("0"), new HologramData { permalink = "https://blocks.local/holograms/zero" });
            codes.Add(ConfigurationId.Parse("1"), new HologramData { permalink = "https://blocks.local/holograms/one" });
            var root = Go("Scene");
            var product = Product(Go("Watch", root), codes, 3);
            var ui = Go("UI", root);
            Add<UIBinder>(ui, "target", product.gameObject);
            var plain = Add<Image>(Go("QR", ui));
            Add<CustomizableGameObjectQRCodeImage>(plain.gameObject, "image", plain);
            var inverted = Add<Image>(Go("QR Inverted", ui));
            // The second image flips RGB and copies red into alpha, so both renderings of one code
            // are checked side by side.
            Add<CustomizableGameObjectQRCodeImage>(inverted.gameObject, "image", inverted, "flipRGB", true, "setAlphaFromRed", true);
            root.SetActive(true);
            // One frame lets the images bind to the product and build their sprites.
            Player.RunFrames(1);

            Assert.True(plain.enabled);
            Assert.Equal(Code("https://blocks.local/holograms/zero"), plain.sprite.texture.GetPixels32());
            var original = plain.sprite.texture.GetPixels32();
            var flipped = inverted.sprite.texture.GetPixels32();
            // Requires at least one dark module, so the code really has content to invert.
            Assert.Contains(original, p => p.r == 0);
            // Per pixel, flipped red is 255 minus original red and alpha equals flipped red. For
            // example, a module with red 0 becomes red 255 and alpha 255.
            for (int i = 0; i < original.Length; i++)
            {
                Assert.Equal(255 - original[i].r, flipped[i].r);
                Assert.Equal(flipped[i].r, flipped[i].a);
            }

            // Option 1 on the only part makes the configuration "1", whose permalink must replace
            // the texture.
            product[0].ApplyOption(1);
            Assert.Equal(Code("https://blocks.local/holograms/one"), plain.sprite.texture.GetPixels32());

            // Configuration "2" has no entry, so the image is expected to be disabled with its
            // sprite cleared.
            product[0].ApplyOption(2);
            Assert.False(plain.enabled);
            Assert.Null(plain.sprite);
        }

        [Fact]
        public void CaptureWritesAPngPerConfigurationAndFillsTheRunsDictionary()
        {
            // A uniquely named temporary folder becomes the current directory, and the PNGs are
            // expected under its Assets/Generated QR Codes.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                var root = Go("Scene");
                Add<HologramCamera>(Go("Hologram Camera", root));
                // Two parts with two options each give four configurations. No code collection is
                // passed, because the generator fills its own.
                var product = Product(Go("Watch", root), null, 2, 2);
                Add<CustomizableObjectDoTweenEnabler>(product.gameObject, "target", product);
                var capture = Add<CaptureAllConfigurations>(Go("Capture", root), "target", product);
                var generator = Add<ConfigurationQRCodeGenerator>(capture.gameObject, "captureHelper", capture, "textureSize", 128);
                // Each screenshot must show its configuration's presets, not a fade still under way.
                var unfinished = new List<string>();
                // For each capture, compares every part's first target colour with the preset the
                // captured id selects. Any mismatch records that id.
                capture.onCapture += (id, screenshot, upload) =>
                {
                    if (product.Cast<ColorPresetCustomizablePart>().Where((p, i) => Mat(p.Targets.First().renderer, 0).color != p.GetColor(id[i])).Any())
                        unfinished.Add(id.ToString());
                };
                root.SetActive(true);

                capture.CaptureAll();
                // Five seconds of player time are given for the capture run to go through every
                // configuration.
                Player.RunSeconds(5);

                var ids = new[] { "0-0", "1-0", "0-1", "1-1" };
                foreach (var id in ids)
                {
                    var file = Path.Combine(folder, "Assets", "Generated QR Codes", id + ".png");
                    // Polls up to 100 times at 50 ms, about five seconds, until the file exists
                    // and is non-empty, since the write can finish after the frames have run.
                    for (int wait = 0; wait < 100 && !(File.Exists(file) && new FileInfo(file).Length > 0); wait++) Thread.Sleep(50);
                    // The file must start with the PNG signature bytes.
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
                }
                // Reads the private dictionaries field through reflection. Its keys are run Guids
                // and its values are per-run code dictionaries.
                var runs = (IDictionary)typeof(ConfigurationQRCodeGenerator).GetField("dictionaries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(generator);
                // Exactly one run must be recorded, and its key must be the capture's RunId.
                var run = Assert.Single(runs.Values.Cast<BlocksHologramDictionary>());
                Assert.Equal(capture.RunId, Assert.Single(runs.Keys.Cast<Guid>()));
                Assert.All(ids, id => Assert.NotNull(run.GetQRCode(ConfigurationId.Parse(id), 128)));
                // "2-0" names an option the first part doesn't have, so no code exists for it.
                Assert.Null(run.GetQRCode(ConfigurationId.Parse("2-0"), 128));
                Assert.Empty(unfinished);
            }
            finally
            {
                // The previous directory is restored first, so the temporary folder is no longer
                // current when it is deleted recursively.
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PermalinkTooLongForACodeGivesNoTexture()
        {
            var codes = ScriptableObject.CreateInstance<BlocksHologramDictionary>();
            // A permalink of over 3000 characters, which the test expects to be too long to encode
            // at size 256.
            codes.Add(ConfigurationId.Parse("0"), new HologramData { permalink = "https://blocks.local/" + new string('x', 3000) });

            // Expects null rather than an exception.
            Assert.Null(codes.GetQRCode(ConfigurationId.Parse("0"), 256));
        }
    }
}

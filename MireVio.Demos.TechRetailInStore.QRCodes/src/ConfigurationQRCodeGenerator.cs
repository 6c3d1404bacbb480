/*
 * Turns each captured configuration into a QR code saved as a PNG and can also gather the uploaded
 * holograms per capture run. While enabled it listens to the capture helper's onCapture event.
 * Each event encodes the hologram's permalink at textureSize and writes it under Assets/Generated
 * QR Codes. It then adds the hologram to the dictionary for the helper's current RunId, creating
 * that dictionary on first use.
 */
using MireVio.Blocks;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

namespace MireVio.Demos.TechRetailInStore.QRCodes
{
    public class ConfigurationQRCodeGenerator : MonoBehaviour
    {
        [SerializeField] private CaptureAllConfigurations captureHelper;
        [SerializeField] private bool createBlocksHologramDictionary = true;
        [SerializeField, Range(128, 1024)] private int textureSize = 256;
        [ReadOnlyField, SerializeField] private string lastEncodedURL;

        /// <summary>
        /// One in-memory dictionary per capture RunId, so configurations from separate runs are not
        /// mixed.
        /// </summary>
        private Dictionary<Guid, BlocksHologramDictionary> dictionaries = new Dictionary<Guid, BlocksHologramDictionary>();

        private void OnEnable()
        {
            captureHelper.onCapture += OnCapture;
        }

        private void OnDisable()
        {
            captureHelper.onCapture -= OnCapture;
        }

        /// <summary>
        /// Capture callback, raised once the upload has completed: saves the QR code of the hologram's
        /// permalink as a PNG named for the configuration and, when enabled, adds the hologram to the
        /// dictionary of the capture run.
        /// </summary>
        private void OnCapture(ConfigurationId id, ScreenshotProgress screenshot, BlockUploadProgress upload)
        {
            SaveQRCode(upload.hologram.permalink, $"Assets/Generated QR Codes/{id}.png");

            if (createBlocksHologramDictionary)
            {
                // RunId is read on each capture, so a new run starts a new dictionary while later
                // captures of the same run share one.
                if (!dictionaries.TryGetValue(captureHelper.RunId, out var dictionary))
                {
                    dictionary = ScriptableObject.CreateInstance<BlocksHologramDictionary>();
                    dictionaries.Add(captureHelper.RunId, dictionary);
                }
                dictionary.Add(id, upload.hologram);
            }
        }

        private void SaveQRCode(string blockURL, string filePath)
        {
            int encodeResult = QRCodeEncodeController.Encode(blockURL, QRCodeEncodeController.CodeMode.Alphanumerical, textureSize, out var qrCode);

            if (encodeResult != 0)
            {
                Debug.LogError($"Failed to encode a QR code! {QRCodeEncodeController.GetEncodeErrorMessage(encodeResult)}");
                return;
            }

            // Set only after a successful encode, so the inspector shows the last URL that
            // produced a PNG.
            lastEncodedURL = blockURL;
            // Creates the folder if it is missing and does nothing if it exists.
            Directory.CreateDirectory("Assets/Generated QR Codes/");
            File.WriteAllBytesAsync(filePath, qrCode.EncodeToPNG());
        }
    }
}

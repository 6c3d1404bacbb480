/*
 * Keeps hologram data keyed by each configuration's string value and draws QR codes from it on
 * request. Add stores or replaces an entry. GetQRCode encodes the stored permalink into a new
 * texture on every call, so each caller gets its own texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.QRCodes
{
    [CreateAssetMenu(menuName = "MireVio/Demos/Blocks Hologram Dictionary")]
    public class BlocksHologramDictionary : ScriptableObject, IConfigQRCodeCollection
    {
        /// <summary>
        /// Keyed by ConfigurationId.StringValue, so adding the same id twice keeps only the later
        /// data.
        /// </summary>
        [SerializeField] private SerializableDictionary<string, Blocks.HologramData> blocks = new SerializableDictionary<string, Blocks.HologramData>();
        public void Add(ConfigurationId id, Blocks.HologramData data)
        {
            var configString = id.StringValue;
            if (blocks.Dictionary.ContainsKey(configString) == true)
            {
                blocks.Dictionary[configString] = data;
            }
            else
            {
                blocks.Dictionary.Add(configString, data);
            }
        }

        public Texture2D GetQRCode(ConfigurationId id, int textureSize)
        {
            if (blocks.Dictionary.TryGetValue(id.StringValue, out var blockData) == false)
            {
                return null;
            }

            int encodeResult = QRCodeEncodeController.Encode(blockData.permalink, QRCodeEncodeController.CodeMode.Alphanumerical, textureSize, out var qrCode);

            // A nonzero result means encoding failed; the error is logged and null is returned,
            // the same as for an unknown id.
            if (encodeResult != 0)
            {
                Debug.LogError($"Failed to encode a QR code! {QRCodeEncodeController.GetEncodeErrorMessage(encodeResult)}");
                return null;
            }

            qrCode.name = $"QR Code for {id}";
            return qrCode;
        }
    }
}

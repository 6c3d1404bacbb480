/*
 * Declares a lookup that returns a QR code texture for a configuration id at a requested texture
 * size.
 */
namespace MireVio.Demos.TechRetailInStore {
    public interface IConfigQRCodeCollection {
        UnityEngine.Texture2D GetQRCode(ConfigurationId id, int textureSize);
    }
}

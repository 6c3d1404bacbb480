/*
 * Shows the QR code for a customizable object's active configuration in a UI Image and redraws it
 * when that configuration changes. Bind moves the change subscription to the new object and draws
 * its current code. OnEnable rebinds the same object so a re-enabled component resubscribes and
 * refreshes, while OnDisable drops the subscription. Each redraw first destroys the sprite and
 * texture made last time, then asks the object for a new code and can recolour it.
 */
using MireVio.Demos.TechRetailInStore.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Demos.TechRetailInStore.QRCodes.UI
{
    public class CustomizableGameObjectQRCodeImage : MonoBehaviour, IComponentBindable<CustomizableGameObject>
    {
        [SerializeField, Range(128, 1024)] private int qrCodeTextureSize = 256;
        [SerializeField] private Image image;
        [SerializeField] private bool flipRGB;
        [SerializeField] private bool setAlphaFromRed;

        CustomizableGameObject target;
        /// <summary>
        /// Sprite made by the last redraw, kept so that it and its texture can be destroyed on the
        /// next one.
        /// </summary>
        Sprite qrCodeSprite;
        public CustomizableGameObject BoundObject => target;

        private void OnEnable()
        {
            Bind(target);
        }

        private void OnDisable()
        {
            if (target != null)
            {
                UnregisterEvents();
            }
        }

        private void RegisterEvents()
        {
            // Removing first keeps a single subscription when Bind or OnEnable registers the same
            // object again.
            target.onActiveConfigurationChanged -= UpdateQRCodeTexture;
            target.onActiveConfigurationChanged += UpdateQRCodeTexture;
        }

        private void UnregisterEvents()
        {
            target.onActiveConfigurationChanged -= UpdateQRCodeTexture;
        }

        public void Bind(CustomizableGameObject target)
        {
            if (this.target != null)
            {
                UnregisterEvents();
            }
            this.target = target;
            if (target != null)
            {
                RegisterEvents();
                UpdateQRCodeTexture(target.ActiveConfiguration);
            }
        }

        private void UpdateQRCodeTexture(ConfigurationId activeConfig)
        {
            // The sprite and texture of the previous code were made here, so they are destroyed
            // before the next code is drawn.
            if (qrCodeSprite != null)
            {
                Destroy(qrCodeSprite.texture);
                Destroy(qrCodeSprite);
            }
            var qrCode = target.GetQRCode(activeConfig, qrCodeTextureSize);
            if (qrCode != null)
            {
                var texture = qrCode;
                if (flipRGB == true || setAlphaFromRed == true)
                {
                    // Recolouring writes into a new texture and then destroys the encoded one, so
                    // each sprite holds just one texture.
                    texture = new Texture2D(qrCode.width, qrCode.height);
                    var pixels = qrCode.GetPixels32();
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        if (flipRGB == true)
                        {
                            // Inverts each channel, so black 0 becomes 255 and white 255 becomes
                            // 0.
                            pixels[i].r = (byte)(255 - pixels[i].r);
                            pixels[i].g = (byte)(255 - pixels[i].g);
                            pixels[i].b = (byte)(255 - pixels[i].b);
                        }

                        if (setAlphaFromRed == true)
                        {
                            // Runs after the flip, so with both options on, a dark module (r 0 to
                            // 255) turns opaque and the light background (255 to 0) turns
                            // transparent.
                            pixels[i].a = pixels[i].r;
                        }
                    }
                    texture.SetPixels32(pixels);
                    texture.Apply();
                    Destroy(qrCode);
                }

                var sprite = Sprite.Create(texture, new Rect(0, 0, qrCode.width, qrCode.height), new Vector2(0.5f, 0.5f));
                image.sprite = sprite;
                qrCodeSprite = sprite;
                // White leaves the sprite's colours untinted.
                image.color = Color.white;
                image.enabled = true;
            }
            else
            {
                // With no code for this configuration, the image is hidden rather than left
                // showing the previous one.
                image.sprite = null;
                image.enabled = false;
            }
        }
    }
}

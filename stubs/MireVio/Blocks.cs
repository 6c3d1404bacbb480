// Stand-in for the maker's hologram hosting service (Blocks), a sign-in service that is not rebuilt
// here: a screenshot is a blank texture (there is no renderer) and every upload completes at once with
// a new permalink. Also the inspector attribute the QR generator uses.
using System;
using UnityEngine;

namespace MireVio.Blocks
{
    [Serializable]
    public class HologramData
    {
        public string permalink;
    }

    public class ScreenshotProgress
    {
        public Texture2D texture;
    }

    public class BlockUploadProgress
    {
        public HologramData hologram;
        public bool IsDone => hologram != null;
    }

    public static class BlocksClient
    {
        public static ScreenshotProgress TakeScreenshot(HologramCamera camera)
        {
            return new ScreenshotProgress { texture = new Texture2D(16, 16) { name = camera.name + " Screenshot" } };
        }

        public static BlockUploadProgress Upload(ScreenshotProgress screenshot, string title)
        {
            var permalink = "https://blocks.local/holograms/" + Guid.NewGuid().ToString("N");
            return new BlockUploadProgress { hologram = new HologramData { permalink = permalink } };
        }
    }

    /// <summary>Shows a serialized field read-only in the inspector; no behaviour in a player.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyFieldAttribute : Attribute
    {
    }
}

// Engine stand-in (not Unity itself): renderers with their materials and bounds, colliders, textures
// (EncodeToPNG by the BigGustave package), sprites and the Animator's bool parameters.
using System;
using System.Collections.Generic;
using BigGustave;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        private Material[] instances;

        /// <summary>The materials the scene gives; GetMaterials hands out this renderer's own copies.</summary>
        public Material[] sharedMaterials
        {
            get => m_Materials;
            set { m_Materials = value; instances = null; }
        }

        [field: SerializeField] public Bounds localBounds { get; set; }
        public Bounds bounds => transform.WorldBounds(localBounds);

        public void GetMaterials(List<Material> m)
        {
            if (instances == null)
                instances = Array.ConvertAll(m_Materials, s => s == null ? null : new Material(s) { name = s.name + " (Instance)" });
            m.Clear();
            m.AddRange(instances);
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public Bounds bounds => transform.WorldBounds(LocalBounds);
        internal virtual Bounds LocalBounds => new Bounds();
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        [field: SerializeField] public Vector3 center { get; set; }
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class Texture2D : Object
    {
        private readonly Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, pixels.Length);
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }

        /// <summary>Row 0 of the texture is its bottom row, as in the engine.</summary>
        public byte[] EncodeToPNG()
        {
            var png = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x];
                    png.SetPixel(new Pixel(p.r, p.g, p.b, p.a, false), x, height - 1 - y);
                }
            return png.Save();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's corner.</summary>
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.TryGetValue(id, out var value) && value;

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (var c in name) hash = hash * 31 + c;
            return hash;
        }
    }
}

// Stand-in for UnityEngine's Texture, Texture2D, Material, Shader, Mesh and Font: data holders, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            m_Pixels = new Color[width * height];
        }
        public TextureFormat format { get; }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public void SetPixel(int x, int y, Color color)
        {
            // Writes outside the texture are dropped here, where Unity clamps or repeats the
            // coordinates by the texture's wrap mode.
            if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
        }
        public void Apply() { }
        internal override void CloneAssetState() => m_Pixels = (Color[])m_Pixels.Clone();
    }

    public sealed class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string propertyName, Color color) => m_Colors[propertyName] = color;
        public Color GetColor(string propertyName) => m_Colors.TryGetValue(propertyName, out var c) ? c : Color.white;
        public void SetFloat(string propertyName, float value) => m_Floats[propertyName] = value;
        internal override void CloneAssetState()
        {
            m_Colors = new Dictionary<string, Color>(m_Colors);
            m_Floats = new Dictionary<string, float>(m_Floats);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // Any name yields a shader, made on first request and shared after, whereas Unity
            // returns null for a shader it cannot find.
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Font : Object { }
}

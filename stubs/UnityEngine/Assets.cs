// Stand-in for UnityEngine's assets and renderers (host: the Unity engine is not rebuilt). They hold
// the values the mod gives them; nothing renders or sounds. AudioSource records what it played.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        /// <summary>Uploads to the GPU in Unity; the stand-in has nothing to upload to.</summary>
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here; in Unity it sets the bit depth of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, which returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Every property name is taken to exist on the stand-in's shaders.</summary>
    public sealed class Material : Object
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; }
        public Color color { get; set; }
        public Texture mainTexture { get; set; }
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color value) => _properties[name] = value;
        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Collider : Component { }

    public sealed class Font : Object
    {
        /// <summary>
        /// The size is ignored and only the first name is kept in this stub; Unity builds the font
        /// at the given size.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font { name = fontnames[0] };
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Component
    {
        /// <summary>Stand-in record of each PlayOneShot: the clip, its volume and the source's pitch.</summary>
        public readonly List<(AudioClip clip, float volume, float pitch)> Played = new List<(AudioClip, float, float)>();

        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public void PlayOneShot(AudioClip clip, float volumeScale) => Played.Add((clip, volumeScale, pitch));
    }
}

/*
 * Stand-in for the engine's (UnityEngine) rendering types. Nothing is drawn: renderers hold
 * materials, materials hold colours and textures by property name, and textures hold pixels that
 * Graphics.Blit and ReadPixels average and copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    /// <summary>Colours and textures by property name; the shader's properties say which names it has.</summary>
    public class Material : Object
    {
        private readonly HashSet<string> properties;
        private readonly Dictionary<string, Color> colours = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        /// <summary>A material whose shader has the given properties.</summary>
        public Material(string name, params string[] shaderProperties)
        {
            this.name = name;
            properties = new HashSet<string>(shaderProperties);
        }

        /// <summary>A copy of another material, with its shader and values.</summary>
        public Material(Material source)
        {
            name = source.name;
            properties = new HashSet<string>(source.properties);
            colours = new Dictionary<string, Color>(source.colours);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public bool HasProperty(string propertyName) => properties.Contains(propertyName);

        public Color GetColor(string propertyName) => colours.TryGetValue(propertyName, out Color colour) ? colour : new Color(0f, 0f, 0f, 0f);

        public void SetColor(string propertyName, Color colour) => colours[propertyName] = colour;

        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out Texture texture) ? texture : null;

        public void SetTexture(string propertyName, Texture texture) => textures[propertyName] = texture;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }
    }

    /// <summary>Pixels, row by row from the bottom left.</summary>
    public class Texture : Object
    {
        internal Color[] pixels;

        public int width { get; protected set; }

        public int height { get; protected set; }

        internal Color Pixel(int x, int y) => pixels[y * width + x];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(new Color(0f, 0f, 0f, 0f), width * height).ToArray();
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colours)
        {
            pixels = (Color[])colours.Clone();
        }

        /// <summary>Copies a rectangle of the active render texture into this texture at the given place.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture this stub leaves the texture as it is, where Unity
            // reads from the screen instead.
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                return;
            }
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    int dx = destX + x;
                    int dy = destY + y;
                    // Pixels that fall outside either texture are skipped silently here, while
                    // Unity reports reading out of bounds.
                    if (sx < from.width && sy < from.height && dx < width && dy < height)
                    {
                        pixels[dy * width + dx] = from.Pixel(sx, sy);
                    }
                }
            }
        }

        /// <summary>
        /// This is empty in the stub, because pixels set here are already in place; Unity's Apply
        /// uploads them to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Unity may hand back a pooled texture from an earlier use, but this stub makes a new
            // one on every call.
            return new RenderTexture { width = width, height = height, pixels = new Color[width * height], name = "TempBuffer" };
        }

        public static void ReleaseTemporary(RenderTexture temporary)
        {
            // Unity puts the texture back in its pool for reuse, but this stub destroys it.
            Destroy(temporary);
        }
    }

    public static class Graphics
    {
        /// <summary>Draws a texture into a render texture: each target pixel averages the source pixels under it.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    int x0 = x * source.width / dest.width;
                    int y0 = y * source.height / dest.height;
                    int x1 = Mathf.Max(x0 + 1, (x + 1) * source.width / dest.width);
                    int y1 = Mathf.Max(y0 + 1, (y + 1) * source.height / dest.height);
                    Color sum = new Color(0f, 0f, 0f, 0f);
                    for (int sy = y0; sy < y1; sy++)
                    {
                        for (int sx = x0; sx < x1; sx++)
                        {
                            sum += source.Pixel(sx, sy);
                        }
                    }
                    dest.pixels[y * dest.width + x] = sum / ((x1 - x0) * (y1 - y0));
                }
            }
        }
    }

    /// <summary>Shows its materials; here it only holds them.</summary>
    public class Renderer : Component
    {
        [SerializeField]
        private Material[] materials = new Material[0];

        public bool enabled = true;

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0)
                {
                    materials = new Material[1];
                }
                materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}

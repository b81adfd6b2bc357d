// Stand-in for the Unity engine: shaders, materials, renderers, textures, sprites and the canvas.
// Nothing is drawn; each keeps the values it is given.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly string[] s_builtIn =
        {
            "Standard", "Sprites/Default", "UI/Default", "Unlit/Color", "Unlit/Texture", "Hidden/Internal-Colored",
            "Particles/Standard Unlit", "Legacy Shaders/Particles/Alpha Blended", "TextMeshPro/Distance Field"
        };
        private static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        private Shader()
        {
        }

        /// <summary>One shader per built-in name; any other name finds nothing.</summary>
        public static Shader Find(string name)
        {
            // Only the nine names listed above are found in this stub, and any other name gives
            // null; Unity finds any shader that is included in the build.
            if (System.Array.IndexOf(s_builtIn, name) < 0)
            {
                return null;
            }
            if (!s_found.TryGetValue(name, out Shader shader) || shader == null)
            {
                s_found[name] = shader = new Shader { name = name };
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                s_ids[name] = id = s_ids.Count + 1;
            }
            return id;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public enum LineAlignment
    {
        View,
        TransformZ
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public LineAlignment alignment { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        /// <summary>Sets as many positions as both the array and positionCount hold.</summary>
        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, _positions, System.Math.Min(positions.Length, _positions.Length));
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixels are kept row by row from the bottom, as Unity stores them.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            // The format and mipChain arguments are ignored in this stub, whereas Unity keeps the
            // format and builds mip levels when mipChain is true.
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Nothing is uploaded anywhere; the pixels stay as they are.
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>Left, bottom, right, top, in pixels.</summary>
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            // The pivot, pixelsPerUnit, extrude and meshType arguments are dropped in this stub,
            // while Unity's sprite keeps its pivot and pixels per unit and builds its mesh from
            // these settings.
            return new Sprite
            {
                texture = texture,
                rect = rect,
                border = border
            };
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>The outermost canvas among this one and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

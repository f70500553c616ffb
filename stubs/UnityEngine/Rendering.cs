// Stand-in for the Unity engine's rendering parts (renderers, meshes, materials, textures, text meshes, fonts, cameras): values only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9 }

    public class Renderer : Component
    {
        bool _enabled = true;
        Material _sharedMaterial;
        [NonSerialized] Material _ownMaterial;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public Material sharedMaterial { get { return _sharedMaterial; } set { _sharedMaterial = value; _ownMaterial = null; } }

        /// <summary>The renderer's own copy of sharedMaterial, made on first read (as Unity does); setting it sets the shared one.</summary>
        public Material material
        {
            get
            {
                if (_ownMaterial != null && _ownMaterial == _sharedMaterial) return _ownMaterial;
                if (_sharedMaterial == null) return null;
                _ownMaterial = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
                _sharedMaterial = _ownMaterial;
                return _ownMaterial;
            }
            set { sharedMaterial = value; }
        }

        /// <summary>A box around the position sized by the world scale; with a TextMesh beside it, sized by the text too.</summary>
        public Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                var size = new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z));
                var text = GetComponent<TextMesh>();
                if (text != null)
                {
                    var measured = text.Measure();
                    size = new Vector3(measured.x * size.x, measured.y * size.y, 0f);
                }
                return new Bounds(transform.position, size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh _sharedMesh;
        [NonSerialized] Mesh _ownMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; _ownMesh = null; } }

        /// <summary>A mesh set here is the filter's own; a shared one is copied on first read, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (_ownMesh != null && _ownMesh == _sharedMesh) return _ownMesh;
                if (_sharedMesh == null) return null;
                _ownMesh = _sharedMesh.Copy();
                _sharedMesh = _ownMesh;
                return _ownMesh;
            }
            set { _sharedMesh = value; _ownMesh = value; }
        }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];

        public Mesh() { }

        /// <summary>Copies in and out, like Unity; setting the vertices recalculates the bounds.</summary>
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])(value ?? new int[0]).Clone(); } }
        public Bounds bounds { get; set; }

        public void Clear() { _vertices = new Vector3[0]; _uv = new Vector2[0]; _triangles = new int[0]; bounds = default(Bounds); }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        internal Mesh Copy()
        {
            return new Mesh { name = name + " Instance", _vertices = _vertices, _uv = _uv, _triangles = _triangles, bounds = bounds };
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Texture _mainTexture;
        Vector2 _mainTextureScale = new Vector2(1f, 1f);
        Vector2 _mainTextureOffset;

        public Material() { }

        /// <summary>A copy of the source's name and properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            _mainTexture = source._mainTexture;
            _mainTextureScale = source._mainTextureScale;
            _mainTextureOffset = source._mainTextureOffset;
        }

        /// <summary>The "_Color" property.</summary>
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return _mainTexture; } set { _mainTexture = value; } }
        public Vector2 mainTextureScale { get { return _mainTextureScale; } set { _mainTextureScale = value; } }
        public Vector2 mainTextureOffset { get { return _mainTextureOffset; } set { _mainTextureOffset = value; } }

        /// <summary>A colour property by name; one never set reads as white (the shaders' usual default).</summary>
        public Color GetColor(string propertyName)
        {
            Color c;
            return _colors.TryGetValue(propertyName, out c) ? c : Color.white;
        }

        public void SetColor(string propertyName, Color color) { _colors[propertyName] = color; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        [NonSerialized] Color[] _pixels;

        Texture2D() { format = TextureFormat.ARGB32; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        /// <summary>Keeps the pixels (for GetPixel); nothing is uploaded anywhere.</summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            if (_pixels == null || _pixels.Length != width * height) _pixels = new Color[width * height];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i >= 0 && x + i < width && y + j >= 0 && y + j < height)
                        _pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        /// <summary>A pixel set by SetPixels (clamped or wrapped by wrapMode); white where none was set.</summary>
        public Color GetPixel(int x, int y)
        {
            if (_pixels == null || width <= 0 || height <= 0) return Color.white;
            if (wrapMode == TextureWrapMode.Clamp) { x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1); }
            else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            return _pixels[y * width + x];
        }

        public void Apply() { }

        /// <summary>Takes the size from a PNG header and returns true; anything else leaves the texture and returns false.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            _pixels = null;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public bool Create() { return true; }
        public void Release() { }
    }

    public class TextMesh : Component
    {
        string _text = "";

        public string text { get { return _text; } set { _text = value ?? ""; } }
        public Font font { get; set; }
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;

        /// <summary>Size of the text in world units before scaling: each character 0.8 x characterSize wide, each line 1.6 x characterSize high
        /// (a 16-pixel font at 0.1 unit per pixel). A plain measure so that wrapping by renderer.bounds works.</summary>
        internal Vector2 Measure()
        {
            var lines = _text.Split('\n');
            return new Vector2(lines.Max(l => l.Length) * 0.8f * characterSize, lines.Length * 1.6f * characterSize);
        }
    }

    public class Font : Object
    {
        public Font() { }
        /// <summary>As in Unity, a font comes with its material.</summary>
        public Material material { get; set; } = new Material();
    }

    public class Camera : Behaviour
    {
        float _orthographicSize = 5f;
        float _aspect;
        bool _aspectSet;
        Rect _rect = new Rect(0f, 0f, 1f, 1f);
        float _nearClipPlane = 0.3f;
        float _farClipPlane = 1000f;
        float _depth;
        RenderTexture _targetTexture;

        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        public Rect rect { get { return _rect; } set { _rect = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }
        public float depth { get { return _depth; } set { _depth = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }

        /// <summary>Width over height; unless set, that of the camera's pixel rect.</summary>
        public float aspect
        {
            get
            {
                if (_aspectSet) return _aspect;
                var p = PixelRect();
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { _aspect = value; _aspectSet = true; }
        }

        /// <summary>The viewport rect in pixels: of the target texture when there is one (as in Unity), else of the screen.</summary>
        internal Rect PixelRect()
        {
            float w = _targetTexture != null ? _targetTexture.width : Screen.width;
            float h = _targetTexture != null ? _targetTexture.height : Screen.height;
            return new Rect(_rect.x * w, _rect.y * h, _rect.width * w, _rect.height * h);
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType(typeof(Camera)))
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // Orthographic maths: the camera looks along +z from transform.position; rotation is ignored.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            float halfHeight = _orthographicSize, halfWidth = _orthographicSize * aspect;
            return new Vector3(p.x + (position.x * 2f - 1f) * halfWidth, p.y + (position.y * 2f - 1f) * halfHeight, p.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.position;
            float halfHeight = _orthographicSize, halfWidth = _orthographicSize * aspect;
            return new Vector3((position.x - p.x) / (2f * halfWidth) + 0.5f, (position.y - p.y) / (2f * halfHeight) + 0.5f, position.z - p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var r = PixelRect();
            return ViewportToWorldPoint(new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var r = PixelRect();
            var v = WorldToViewportPoint(position);
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        /// <summary>A ray from the near plane at the screen point, straight along +z.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, _nearClipPlane)), new Vector3(0f, 0f, 1f));
        }
    }
}

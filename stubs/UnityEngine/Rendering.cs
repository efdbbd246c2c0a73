// Stand-in for the Unity engine (UnityEngine.CoreModule rendering types): materials keep their
// properties in dictionaries, renderers hold materials, lights and cameras hold their settings.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name) => StringId(name);
        internal static int StringId(string name) { unchecked { int h = 17; foreach (char c in name) h = h * 31 + c; return h; } }
        static readonly Dictionary<int, string> idNames = new Dictionary<int, string>();
        internal static string NameOf(int id) => idNames.TryGetValue(id, out var n) ? n : id.ToString();
        internal static int Register(string name) { int id = StringId(name); idNames[id] = name; return id; }
        public int renderQueue { get; set; } = 2000;
        public bool isSupported => true;
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.props) props[p.Key] = p.Value;
            foreach (string k in source.keywords) keywords.Add(k);
            renderQueue = source.renderQueue;
        }
        protected internal override Object CloneAsset() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); foreach (string k in value) keywords.Add(k); } }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        static string N(int id) => Shader.NameOf(id);
        T Get<T>(string name, T fallback = default) => props.TryGetValue(name, out var v) && v is T t ? t : fallback;
        public bool HasProperty(string name) => props.ContainsKey(name);
        public bool HasProperty(int id) => HasProperty(N(id));
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetColor(int id, Color value) => SetColor(N(id), value);
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => GetColor(N(id));
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetFloat(int id, float value) => SetFloat(N(id), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => GetFloat(N(id));
        public void SetInt(string name, int value) => props[name] = (float)value;
        public void SetInt(int id, int value) => SetInt(N(id), value);
        public int GetInt(string name) => (int)Get(name, 0f);
        public int GetInt(int id) => GetInt(N(id));
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(N(id), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(N(id));
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(N(id), value);
        public Texture GetTexture(string name) => Get<Texture>(name);
        public Texture GetTexture(int id) => GetTexture(N(id));
        public void SetTextureOffset(string name, Vector2 value) => props[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => props[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public string[] GetTexturePropertyNames() => props.Where(p => p.Value is Texture).Select(p => p.Key).ToArray();
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var p in m.props) props[p.Key] = p.Value; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public void SetColor(string name, Color v) => props[name] = v;
        public void SetColor(int id, Color v) => props[Shader.NameOf(id)] = v;
        public void SetFloat(string name, float v) => props[name] = v;
        public void SetFloat(int id, float v) => props[Shader.NameOf(id)] = v;
        public void SetTexture(string name, Texture v) => props[name] = v;
        public void SetTexture(int id, Texture v) => props[Shader.NameOf(id)] = v;
        public void SetVector(string name, Vector4 v) => props[name] = v;
        public void SetVector(int id, Vector4 v) => props[Shader.NameOf(id)] = v;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) ? (Color)v : default;
        public float GetFloat(string name) => props.TryGetValue(name, out var v) ? (float)v : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void Clear() => props.Clear();
        public bool isEmpty => props.Count == 0;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public static Texture2D whiteTexture => new Texture2D(1, 1) { pixels = new[] { Color.white } };
        public static Texture2D blackTexture => new Texture2D(1, 1) { pixels = new[] { Color.black } };
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] c) => pixels = (Color[])c.Clone();
        public void Apply() { }
    }
    public class Texture3D : Texture { }
    public class Cubemap : Texture { }
    public class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; } }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int vertexCount => vertices.Length;
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) return;
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] shared = new Material[0];
        bool instanced;
        [field: SerializeField] public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; }
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        /// <summary>The renderer's own copies of its materials, made on first use, as the engine does.</summary>
        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; instanced = true; }
        }
        public Material material
        {
            get { Instance(); return shared.Length > 0 ? shared[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
        }
        /// <summary>Sets the shared materials from a list.</summary>
        public void SetMaterials(List<Material> materials) => sharedMaterials = materials?.ToArray();
        MaterialPropertyBlock block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public bool HasPropertyBlock() => block != null;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class BillboardRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { Array.Copy(points, positions, Math.Min(points.Length, positions.Length)); return points.Length; }
    }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float aspect { get; set; } = 16f / 9f;
        public RenderTexture targetTexture { get; set; }
        public Vector3 WorldToScreenPoint(Vector3 position) => transform.InverseTransformPoint(position);
        public Vector3 WorldToViewportPoint(Vector3 position) => transform.InverseTransformPoint(position);
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
        public Ray ViewportPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Light sun { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public int RenderProbe() => 0;
    }
    public class LODGroup : Component { }
    public class Terrain : Behaviour { }
    public class WindZone : Component { }
    public class Projector : Behaviour { public Material material { get; set; } }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom }
    public enum DefaultReflectionMode { Skybox, Custom }
}

// Stand-in for the Unity engine (UnityEngine.CoreModule rendering types): materials keep their
// properties in dictionaries, renderers hold materials, lights and cameras hold their settings.
// Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // Any name gives a shader here, made on first request and reused afterwards, while
            // Unity's Shader.Find returns null for a name it does not know.
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        internal static int StringId(string name) { unchecked { int h = 17; foreach (char c in name) h = h * 31 + c; return h; } }
        internal static string NameOf(int id) => id.ToString();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.props) props[p.Key] = p.Value;
            renderQueue = source.renderQueue;
        }
        protected internal override Object CloneAsset() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// Ids become their decimal text here, so a property set by id and one read by name are
        /// separate entries, unlike Unity, where a Shader.PropertyToID id and its name address the
        /// same property.
        /// </summary>
        static string N(int id) => Shader.NameOf(id);
        T Get<T>(string name, T fallback = default) => props.TryGetValue(name, out var v) && v is T t ? t : fallback;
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
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(N(id), value);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(N(id), value);
        public Texture GetTexture(string name) => Get<Texture>(name);
        public Texture GetTexture(int id) => GetTexture(N(id));
        public void SetTextureOffset(string name, Vector2 value) => props[name + "_ST_offset"] = value;
        public void SetTextureScale(string name, Vector2 value) => props[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored here, while Unity creates the texture in
        /// that format and, if asked, with a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
    }
    public class Cubemap : Texture { }
    public class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; } }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        /// <summary>
        /// The pivot is ignored here, while Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public int vertexCount => vertices.Length;
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// This returns the shared mesh itself, while Unity's MeshFilter.mesh makes and returns an
        /// instance copy on first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] shared = new Material[0];
        bool instanced;
        [field: SerializeField] public bool enabled { get; set; } = true;
        /// <summary>
        /// This is only the transform's position and lossy scale, not a box around the mesh as
        /// Unity's Renderer.bounds is.
        /// </summary>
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
    }
    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This returns any camera found, while Unity's Camera.main looks for an enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public float depth { get; set; }
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

// Stand-in for the Unity engine: rendering kept as data (renderers, materials, shaders, sprites, lights, cameras).
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Nothing is drawn here. Renderers, materials, lights and cameras only hold the values set on
    /// them, and the drawing calls below do nothing.
    /// </summary>
    public enum LightType { Spot, Directional, Point, Area, Disc }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    [Serializable]
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public override string ToString() => "(x:" + x.ToString("F2") + ", y:" + y.ToString("F2") + ", width:" + width.ToString("F2") + ", height:" + height.ToString("F2") + ")";
    }

    public sealed class Shader : Object
    {
        // The shaders the files ask for (and Standard, the sprite default, an unlit one with no colour), with their properties.
        static readonly Dictionary<string, string> known = new Dictionary<string, string>
        {
            ["Standard"] = "_Color _MainTex _Cutoff _Glossiness _GlossMapScale _Metallic _MetallicGlossMap _BumpScale _BumpMap _OcclusionStrength _OcclusionMap _EmissionColor _EmissionMap",
            ["Universal Render Pipeline/Lit"] = "_BaseMap _BaseColor _Cutoff _Smoothness _Metallic _MetallicGlossMap _BumpScale _BumpMap _OcclusionStrength _OcclusionMap _EmissionColor _EmissionMap _MainTex _Color _Glossiness _GlossMapScale",
            ["Legacy Shaders/Diffuse"] = "_Color _MainTex",
            ["Sprites/Default"] = "_MainTex _Color _RendererColor",
            ["Unlit/Texture"] = "_MainTex",
        };
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal string[] properties = new string[0];

        Shader() { }
        /// <summary>
        /// Only the five listed names give a shader, and any other name gives null here. Unity
        /// finds any shader that is present in the build.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null || !known.TryGetValue(name, out string props)) return null;
            if (!found.TryGetValue(name, out Shader s) || !s) found[name] = s = new Shader { name = name, properties = props.Split(' ') };
            return s;
        }

        internal static object Default(string p) =>
            p.EndsWith("Tex") || p.EndsWith("Map") ? null
            : p == "_EmissionColor" ? Color.black
            : p.Contains("Color") || p.Contains("Tint") ? Color.white
            : p == "_Metallic" ? 0f
            : p == "_Glossiness" || p == "_Smoothness" || p == "_Cutoff" ? (object)0.5f : 1f;
    }

    public class Material : Object
    {
        Shader shaderField;
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { CopyFrom(source); name = source.name; }

        internal override void CopyFrom(Object other)
        {
            var m = (Material)other;
            shaderField = m.shaderField;
            values = new Dictionary<string, object>(m.values);
        }

        // A new shader keeps the values of the properties both have; the others start at the shader's defaults.
        public Shader shader
        {
            get => shaderField;
            set
            {
                shaderField = value;
                if (value != null) foreach (string p in value.properties) if (!values.ContainsKey(p)) values[p] = Shader.Default(p);
            }
        }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string name) => shaderField != null && shaderField.properties.Contains(name);
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Texture GetTexture(string name) => values.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out object v) && v is Color c ? c : default;

        internal void CopyInto(MaterialPropertyBlock dest)
        {
            dest.values.Clear();
            foreach (var pair in values) dest.values[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        protected Texture() { }
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here. Unity keeps it as the bit depth of the texture's
        /// depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));

        // pivot is given relative to the rect (0..1), kept in pixels as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Mesh : Object
    {
        PrimitiveType? primitiveType;
        internal PrimitiveType? primitive
        {
            get => primitiveType;
            set
            {
                primitiveType = value;
                if (value.HasValue) bounds = new Bounds(Vector3.zero, value.Value switch
                {
                    PrimitiveType.Plane => new Vector3(10f, 0f, 10f),
                    PrimitiveType.Quad => new Vector3(1f, 1f, 0f),
                    PrimitiveType.Cylinder or PrimitiveType.Capsule => new Vector3(1f, 2f, 1f),
                    _ => Vector3.one,
                });
            }
        }
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        [SerializeField] internal List<Material> mats = new List<Material>();
        [SerializeField] internal bool enabledField = true;
        readonly HashSet<Material> own = new HashSet<Material>();
        MaterialPropertyBlock block;
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get => enabledField; set => enabledField = value; }

        public Material sharedMaterial
        {
            get => mats.Count > 0 ? mats[0] : null;
            set { if (mats.Count == 0) mats.Add(value); else mats[0] = value; }
        }
        public Material[] sharedMaterials { get => mats.ToArray(); set => mats = new List<Material>(value ?? new Material[0]); }

        // Reading material gives this renderer its own copy, once.
        public Material material
        {
            get { Own(0); return sharedMaterial; }
            set => sharedMaterial = value;
        }
        void Own(int i)
        {
            if (i >= mats.Count || !mats[i] || own.Contains(mats[i])) return;
            mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            own.Add(mats[i]);
        }

        // Null clears: the renderer's block (and its per-material ones), or that material's block.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; blocks.Clear(); return; }
            properties.CopyInto(block = new MaterialPropertyBlock());
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) { blocks.Remove(materialIndex); return; }
            properties.CopyInto(blocks[materialIndex] = new MaterialPropertyBlock());
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => (block ?? new MaterialPropertyBlock()).CopyInto(dest);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) =>
            (blocks.TryGetValue(materialIndex, out MaterialPropertyBlock b) ? b : new MaterialPropertyBlock()).CopyInto(dest);
        public bool HasPropertyBlock() => block != null || blocks.Count > 0;

        // The world box of the mesh (or sprite) under the object's pose; a unit box at the position without one.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Bounds local;
                if (this is SpriteRenderer sr && sr.sprite) local = sr.sprite.bounds;
                else if (GetComponent<MeshFilter>() is MeshFilter f && f.sharedMesh) local = f.sharedMesh.bounds;
                else return new Bounds(t.position, Vector3.one);
                var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        static Material spritesDefault;
        public SpriteRenderer()
        {
            if (!spritesDefault) spritesDefault = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            mats.Add(spritesDefault);
        }
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public sealed class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
    }

    public sealed class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public DepthTextureMode depthTextureMode { get; set; }
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // The first enabled camera, in creation order, on an active object tagged MainCamera.
        public static Camera main =>
            sceneObjects.Where(g => !g.destroyed && g.activeInHierarchy && g.CompareTag("MainCamera"))
                .SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.isEnabledNow && !c.destroyed);

        // A perspective ray from the camera's position through the point; the centre gives transform.forward.
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / Math.Max(1, Screen.width), pos.y / Math.Max(1, Screen.height), pos.z));
        /// <summary>
        /// The ray starts at the camera's position here, while Unity starts it on the near clip
        /// plane. The aspect used always follows the screen, while Unity also lets aspect be set.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((pos.x * 2f - 1f) * t * aspect, (pos.y * 2f - 1f) * t, 1f);
            return new Ray(transform.position, transform.rotation * local.normalized);
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static Color ambientLight { get; set; }

        static RenderSettings() => HostReset();
        internal static void HostReset()
        {
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both Blit calls do nothing here, so dest keeps its contents. Unity copies source into
        /// dest, through the material's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// This draws nothing here. Unity draws the wire sphere in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

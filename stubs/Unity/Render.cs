// Stand-in for UnityEngine's rendering and animation types (not the real engine): plain data holders, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CullMode { Off, Front, Back }
}

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
        public Material material { get { Own(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get { Own(); return sharedMaterials; } set => sharedMaterials = value; }
        void Own() { for (int i = 0; i < mats.Length; i++) if (mats[i] && !mats[i].instanced) mats[i] = new Material(mats[i]) { instanced = true }; }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }
    public partial class MeshFilter : Component { }
    public partial class Mesh : Object { }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// An unknown name creates and caches a new Shader in this stub. Unity returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { objName = name }; return s; }
    }

    public partial class Material : Object
    {
        internal bool instanced;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            objName = source.objName; shader = source.shader;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST", Vector2.one); set => props["_MainTex_ST"] = value; }
        public Vector2 mainTextureOffset { get => Get("_MainTex_Offset", Vector2.zero); set => props["_MainTex_Offset"] = value; }
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        /// <summary>
        /// True only for properties already set or declared on this Material. In Unity it reports
        /// the shader's properties whether they were set or not.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int v) => props[n] = (float)v;
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void EnableKeyword(string k) => keywords.Add(k);
        internal void Declare(string n) { if (!props.ContainsKey(n)) props[n] = 0f; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public partial class Texture2D : Texture
    {
        Color[] px;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; px = new Color[Math.Max(0, width * height)]; }
        bool In(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;
        public void SetPixel(int x, int y, Color c) { if (In(x, y)) px[y * width + x] = c; }
        /// <summary>
        /// Does nothing in this stub. In Unity, Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        internal static Sprite Blank(string name) => new Sprite { objName = name, texture = new Texture2D(1, 1) { name = name } };
    }

    public enum LightType { Spot, Directional, Point, Area }

    public partial class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }

    public partial class Camera : Behaviour
    {
        public static Camera main { get { foreach (var c in StandIn.Engine.FindAll<Camera>()) if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c; return null; } }
    }

    public partial class Animator : Behaviour
    {
        public string[] layerNames = { "Base Layer" };
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<int, string> states = new Dictionary<int, string>();
        public float speed = 1f;
        public int GetLayerIndex(string n) => Array.IndexOf(layerNames, n);
        public void SetFloat(string n, float v) => floats[n] = v;
        /// <summary>
        /// Sets the value at once and ignores dampTime and deltaTime. Unity moves the value toward
        /// its target over dampTime.
        /// </summary>
        public void SetFloat(string n, float v, float dampTime, float deltaTime) => floats[n] = v;
        public float GetFloat(string n) => floats.TryGetValue(n, out var v) ? v : 0f;
        public void Play(string state, int layer = -1, float normalizedTime = 0f) => states[Math.Max(0, layer)] = state;
        /// <summary>
        /// Switches state at once with no fade and ignores fixedTime, unlike Unity's timed
        /// cross-fade.
        /// </summary>
        public void CrossFadeInFixedTime(string state, float fade, int layer = -1, float fixedTime = 0f) => Play(state, layer);
    }

    public partial struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public partial struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public partial class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
    }
}

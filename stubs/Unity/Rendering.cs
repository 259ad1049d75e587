// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}
namespace UnityEngine
{
    public class Shader : Object
    {
        internal HashSet<string> properties = new HashSet<string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// Unlike Unity, which returns null for an unknown shader name, this stub always returns a
        /// shader and caches one per name; only "Standard" and "Sprites/Default" get any
        /// properties.
        /// </summary>
        public static Shader Find(string name)
        {
            if (found.TryGetValue(name, out var s)) return s;
            s = new Shader { name = name };
            if (name == "Standard") s.properties.UnionWith(new[] { "_Color", "_MainTex", "_EmissionColor", "_EmissionMap", "_SrcBlend", "_DstBlend", "_ZWrite", "_Mode", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap" });
            else if (name == "Sprites/Default") s.properties.UnionWith(new[] { "_MainTex", "_Color" });
            return found[name] = s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { shader = source.shader; CopyPropertiesFromMaterial(source); name = source.name; }
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.props) props[kv.Key] = kv.Value; keywords.UnionWith(m.keywords); renderQueue = m.renderQueue; }
        public bool HasProperty(string n) => props.ContainsKey(n) || (shader != null && shader.properties.Contains(n));
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => Get(n, Color.clear);
        public void SetFloat(string n, float f) => props[n] = f;
        public void SetInt(string n, int i) => props[n] = (float)i;
        public void SetTexture(string n, Texture t) => props[n] = t;
        
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => SetTexture("_MainTex", value); }
        public void EnableKeyword(string k) => keywords.Add(k);
        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public int applied;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (!white) { white = new Texture2D(4, 4); var c = new Color[16]; for (int i = 0; i < 16; i++) c[i] = Color.white; white.SetPixels(c); } return white; } }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels(Color[] c) => Array.Copy(c, pixels, Math.Min(c.Length, pixels.Length));
        /// <summary>
        /// Apply only counts calls here, while Unity uploads the pixel data to the GPU.
        /// </summary>
        public void Apply() => applied++;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => applied++;
        internal override Object CloneAsset() { var t = new Texture2D(width, height) { name = name, wrapMode = wrapMode, filterMode = filterMode }; t.SetPixels(pixels); return t; }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Unlike Unity, which decodes PNG or JPG pixels, this stub accepts only a PNG
            // signature, reads width and height from the header and leaves every pixel cleared.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int W(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
            tex.Resize(W(16), W(20));
            return true;
        }
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => new Sprite { texture = t, rect = r, pivot = pivot, name = t ? t.name : "" };
        /// <summary>
        /// pixelsPerUnit is ignored here, unlike Unity, which uses it to set the sprite's size in
        /// world units.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit) => Create(t, r, pivot);
    }

    [Serializable]

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Color[] colors = new Color[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Bounds bounds;
        public IndexFormat indexFormat;
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        /// <summary>
        /// UV channels other than 0 are dropped here, and SetTriangles ignores the submesh index,
        /// unlike Unity, which keeps separate UV channels and submeshes.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); }
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void SetTriangles(int[] t, int submesh) => triangles = (int[])t.Clone();
        public int vertexCount => vertices.Length;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }
        internal override Object CloneAsset()
        {
            var m = (Mesh)MemberwiseClone();
            m.destroyed = false; m.name = name + "(Clone)";
            m.vertices = (Vector3[])vertices.Clone(); m.normals = (Vector3[])normals.Clone(); m.uv = (Vector2[])uv.Clone();
            m.triangles = (int[])triangles.Clone(); m.colors = (Color[])colors.Clone(); m.bindposes = (Matrix4x4[])bindposes.Clone();
            return m;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        public Material material
        {
            get { var m = sharedMaterial; if (m && !owned.Contains(m)) { m = new Material(m) { name = m.name + " (Instance)" }; owned.Add(m); sharedMaterial = m; } return m; }
            set => sharedMaterial = value;
        }
        public Material[] materials { get { for (int i = 0; i < sharedMaterials.Length; i++) if (sharedMaterials[i] && !owned.Contains(sharedMaterials[i])) { sharedMaterials[i] = new Material(sharedMaterials[i]); owned.Add(sharedMaterials[i]); } return (Material[])sharedMaterials.Clone(); } set => sharedMaterials = (Material[])value.Clone(); }
        readonly HashSet<Material> owned = new HashSet<Material>();
        /// <summary>
        /// Bounds here are a zero-size box at the transform position, while Unity's renderer bounds
        /// enclose the rendered geometry in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>
        /// Unity's isVisible means that some camera renders the object, while this stub only checks
        /// enabled and active in hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }
    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        /// <summary>
        /// BakeMesh here copies the shared mesh without applying bone poses, while Unity bakes the
        /// current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh m, bool useScale = false) { if (sharedMesh) { m.vertices = (Vector3[])sharedMesh.vertices.Clone(); m.normals = (Vector3[])sharedMesh.normals.Clone(); m.uv = (Vector2[])sharedMesh.uv.Clone(); m.triangles = (int[])sharedMesh.triangles.Clone(); } }
    }
    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public Material trailMaterial;
        public Mesh mesh;
        public float lengthScale = 2, velocityScale, minParticleSize, maxParticleSize = 0.5f;
    }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public float widthMultiplier = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public AnimationCurve widthCurve = AnimationCurve.Constant(0, 1, 1);
        public Gradient colorGradient = new Gradient();
        public LineTextureMode textureMode;
        public int numCapVertices;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public void SetPositions(Vector3[] p) { if (p.Length > points.Length) Array.Resize(ref points, p.Length); Array.Copy(p, points, p.Length); }
    }
    public class TrailRenderer : Renderer
    {
        public float time = 5, minVertexDistance = 0.1f, widthMultiplier = 1;
        public bool emitting = true, autodestruct;
        public Color startColor = Color.white, endColor = Color.white;
        public AnimationCurve widthCurve = AnimationCurve.Constant(0, 1, 1);
        public Gradient colorGradient = new Gradient();
        public LineTextureMode textureMode;
        public int numCapVertices;
        public int positionCount;
        public void Clear() => positionCount = 0;
    }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1, range = 10, spotAngle = 30;
        public LightShadows shadows;
    }
}

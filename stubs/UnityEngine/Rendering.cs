// Stand-in for the Unity engine (UnityEngine): cameras, rays and colliders for real; rendering
// plainly. Materials keep colours, floats and textures in separate maps, Texture2D decodes PNG and
// JPEG (StbImageSharp) and writes PNG (StbImageWriteSharp); nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror }
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipmap flag are ignored, and pixels always take four bytes each, unlike
        /// Unity, which stores the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>Decodes PNG or JPEG bytes and takes the image's size; false and no change otherwise.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = img.Width;
                height = img.Height;
                pixels = img.Data;
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        /// <summary>The pixel at (x, y), counted from the bottom left as Unity does.</summary>
        public Color GetPixel(int x, int y)
        {
            int i = ((height - 1 - y) * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped, unlike Unity, which keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader, unlike Unity, which returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }
        internal override Object CloneObject() => new Material(this);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color GetColor(string n) => colors.TryGetValue(n, out var c) ? c : Color.white;
        public void SetColor(string n, Color c) => colors[n] = c;
        public float GetFloat(string n) => floats.TryGetValue(n, out var f) ? f : 0f;
        public void SetFloat(string n, float f) => floats[n] = f;
        public Texture GetTexture(string n) => textures.TryGetValue(n, out var t) ? t : null;
        public void SetTexture(string n, Texture t) => textures[n] = t;
        public bool HasFloat(string n) => floats.ContainsKey(n);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public Bounds bounds { get; set; }
        public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }
        public void Clear() { vertices = null; uv = null; triangles = null; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component
    {
        Material shared;
        bool ownsMaterial;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => shared; set { shared = value; ownsMaterial = false; } }
        /// <summary>The first use gives this renderer its own copy of the shared material, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; ownsMaterial = true; }
                return shared;
            }
            set { shared = value; ownsMaterial = true; }
        }
        /// <summary>
        /// Only one material is kept and extra entries are dropped, unlike Unity, where a renderer
        /// can hold several.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => material = value.FirstOrDefault(); }
        internal override void ResetClone() { ownsMaterial = false; }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera" && c.isActiveAndEnabled);

        public Ray ScreenPointToRay(Vector3 p)
        {
            float tanY = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tanX = tanY * aspect;
            float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f;
            Vector3 dir = transform.rotation * new Vector3(nx * tanX, ny * tanY, 1f);
            return new Ray(transform.position, dir);
        }

        /// <summary>Screen point of a world point (z is the distance ahead; negative when behind).</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float tanY = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tanX = tanY * aspect;
            if (MathF.Abs(local.z) < 1e-6f) return new Vector3(float.NaN, float.NaN, 0);
            float nx = local.x / (local.z * tanX), ny = local.y / (local.z * tanY);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual bool Intersect(Ray ray, out float distance) { distance = 0; return false; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override bool Intersect(Ray ray, out float distance)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center);
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            distance = 0;
            if (disc < 0) return false;
            float sq = MathF.Sqrt(disc), t = -b - sq;
            if (t < 0) t = -b + sq;
            if (t < 0) return false;
            distance = t;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool Intersect(Ray ray, out float distance)
        {
            // Slab test in the box's local space.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(ds[i]) < 1e-9f) { if (os[i] < -hs[i] || os[i] > hs[i]) return false; continue; }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                tmin = MathF.Max(tmin, MathF.Min(t1, t2));
                tmax = MathF.Min(tmax, MathF.Max(t1, t2));
            }
            if (tmax < MathF.Max(tmin, 0)) return false;
            Vector3 hit = transform.TransformPoint(o + center + d * (tmin >= 0 ? tmin : tmax));
            distance = (hit - ray.origin).magnitude;
            return true;
        }
    }

    /// <summary>
    /// This collider is never hit, because it inherits the base Intersect that always returns
    /// false, unlike Unity, which tests the mesh.
    /// </summary>
    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Intersect(ray, out float d) && d <= maxDistance && (!found || d < hit.distance))
                {
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                    found = true;
                }
            }
            return found;
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance, DefaultRaycastLayers);
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

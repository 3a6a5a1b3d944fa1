// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): cameras, lights, renderers,
// materials, textures, meshes and particle emitters. Nothing is drawn; they hold their values and
// do what their callers read back, written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public float depth;
        public Color backgroundColor = Color.black;
        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Host.Behaviours<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }
        public static Camera mainCamera { get { return main; } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(Screen.width * 0.5f + local.x * f / z, Screen.height * 0.5f + local.y * f / z, local.z);
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
        public float range { get; set; } = 10f;
        public LightType type { get; set; } = LightType.Point;
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int lightmapIndex { get; set; } = -1;
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value ?? new Material[0]; } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        /// <summary>The renderer's own copy of its first material, made on first use as the engine does.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) };
                else if (m_Materials[0] != null && !m_Materials[0].m_Instance) m_Materials[0] = new Material(m_Materials[0]) { m_Instance = true };
                return m_Materials[0];
            }
            set { sharedMaterial = value; }
        }
        /// <summary>
        /// The getter returns the stored array itself and instances nothing, unlike Unity, whose
        /// materials getter gives the renderer its own copy of every material.
        /// </summary>
        public Material[] materials { get { return m_Materials; } set { m_Materials = value; } }
        /// <summary>
        /// True whenever the renderer is enabled and its object active, unlike Unity, where
        /// isVisible depends on whether any camera actually sees the renderer.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.active; } }
        /// <summary>
        /// A box centred on the transform's position and sized by its lossy scale, unlike Unity,
        /// which gives the world-space bounds of the drawn geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public class Material : Object
    {
        internal bool m_Instance;
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : "Default"; }
        public Material(Material source) { shader = source.shader; name = source.name + " (Instance)"; foreach (var p in source.m_Props) m_Props[p.Key] = p.Value; }
        T Get<T>(string k, T d) { return m_Props.TryGetValue(k, out object v) ? (T)v : d; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color value) { m_Props[propertyName] = value; }
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetFloat(string propertyName, float value) { m_Props[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { m_Props[propertyName + "_Offset"] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_Offset", Vector2.zero); }
        /// <summary>
        /// Always returns true and sets nothing up for drawing, unlike Unity, where SetPass
        /// activates the shader pass for rendering and can return false.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        internal override Object CloneAsset() { return new Material(this); }
    }

    public sealed class Shader : Object
    {
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        /// <summary>
        /// Always returns a new shader with the given name, unlike Unity, which returns null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 64;
        public int height { get; set; } = 64;
    }
    /// <summary>A blank placeholder texture: it has a name and a size.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(string name, int width, int height) : this(width, height) { this.name = name; }
    }

    public sealed class Mesh : Object
    {
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public Vector4[] tangents = new Vector4[0];
        public int vertexCount { get { return vertices.Length; } }
        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); while (m_SubMeshes.Count > Math.Max(1, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); }
        }
        public int[] triangles { get { return m_SubMeshes.SelectMany(t => t).ToArray(); } set { m_SubMeshes.Clear(); m_SubMeshes.Add(value ?? new int[0]); } }
        public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }
        public Bounds bounds { get; private set; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; tangents = new Vector4[0]; m_SubMeshes.Clear(); m_SubMeshes.Add(new int[0]); }
        internal override Object CloneAsset()
        {
            var m = new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(), uv2 = (Vector2[])uv2.Clone(), colors = (Color[])colors.Clone(), tangents = (Vector4[])tangents.Clone() };
            m.m_SubMeshes.Clear();
            m.m_SubMeshes.AddRange(m_SubMeshes.Select(t => (int[])t.Clone()));
            m.bounds = bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Own;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Own = false; } }
        /// <summary>The filter's own copy of its mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Own = true; }
                else if (!m_Own) { m_Mesh = (Mesh)m_Mesh.CloneAsset(); m_Own = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Own = true; }
        }
    }

    /// <summary>A particle emitter: emitted particles are counted.</summary>
    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; } = true;
        public bool emit { get; set; } = true;
        public float maxSize = 0.1f;
        public float minEmission = 10f, maxEmission = 10f;
        public int emitted { get; private set; }
        public void Emit() { Emit(Mathf.RoundToInt(Random.Range(minEmission, maxEmission))); }
        public void Emit(int count)
        {
            // Only adds to the counter and spawns no particles, unlike the engine's emitter.
            emitted += count;
        }
    }

    public sealed class LightmapData
    {
        public Texture2D lightmap { get; set; }
    }
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
}

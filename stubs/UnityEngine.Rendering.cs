// Stand-in for the engine's rendering, audio and animation holders (UnityEngine Camera, Renderer, Material, Mesh, AudioSource, Animator..., UnityEngine.Rendering and .Universal): state only, visibility by frustum test; not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A perspective camera. main is the active enabled one tagged "MainCamera".</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            float th = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(p.x / (z * th * aspect) * 0.5f + 0.5f, p.y / (z * th) * 0.5f + 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>The six planes of the camera's view (left, right, bottom, top, near, far), normals inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Quaternion rot = t.rotation;
            Vector3 pos = t.position, fwd = rot * Vector3.forward;
            float th = (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tw = th * camera.aspect;
            return new[]
            {
                new Plane(rot * new Vector3(1, 0, tw).normalized, pos),
                new Plane(rot * new Vector3(-1, 0, tw).normalized, pos),
                new Plane(rot * new Vector3(0, 1, th).normalized, pos),
                new Plane(rot * new Vector3(0, -1, th).normalized, pos),
                new Plane(fwd, pos + fwd * camera.nearClipPlane),
                new Plane(-fwd, pos + fwd * camera.farClipPlane)
            };
        }

        /// <summary>False when the box lies wholly behind any plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (Vector3.Dot(n, c) + p.distance + reach < 0)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Draws its object's mesh with its materials. Reading materials first gives this renderer its own
    /// copies. Each frame it sends OnBecameVisible / OnBecameInvisible as its bounds enter or leave
    /// Camera.main's view.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private bool ownCopies;
        private static HashSet<Renderer> seen = new HashSet<Renderer>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                ownCopies = false;
            }
        }

        public Material[] materials
        {
            get
            {
                if (!ownCopies)
                {
                    m_Materials = m_Materials.Select(m => m != null ? new Material(m) : null).ToArray();
                    ownCopies = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                ownCopies = true;
            }
        }

        /// <summary>World box of the MeshFilter's mesh, or a unit box around the object.</summary>
        public Bounds bounds => LocalMeshBounds(gameObject, out Vector3 c, out Vector3 s)
            ? PhysicsWorld.WorldBox(transform, c, s) : new Bounds(transform.position, Vector3.one);

        internal static bool LocalMeshBounds(GameObject go, out Vector3 center, out Vector3 size)
        {
            MeshFilter filter = go.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            center = size = Vector3.zero;
            if (mesh == null || mesh.vertexCount == 0)
                return false;
            Bounds b = mesh.bounds;
            center = b.center;
            size = b.size;
            return true;
        }

        internal static void UpdateVisibility()
        {
            Camera cam = Camera.main;
            Plane[] planes = cam != null ? GeometryUtility.CalculateFrustumPlanes(cam) : null;
            var now = new HashSet<Renderer>();
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
                if (r.enabled && planes != null && GeometryUtility.TestPlanesAABB(planes, r.bounds))
                {
                    now.Add(r);
                    if (!seen.Contains(r))
                        r.gameObject.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
                }
            foreach (Renderer r in seen)
            {
                if (r == null || now.Contains(r))
                    continue;
                // An inactive object hears nothing; it keeps its state until it is active again.
                if (!r.gameObject.activeInHierarchy)
                    now.Add(r);
                else
                    r.gameObject.SendMessage("OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
            }
            seen = now;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Named colour, texture and number properties; color is "_Color".</summary>
    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum RenderTextureFormat
    {
        Default = 7
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
    }

    /// <summary>Vertices and uvs only (no triangles); vertices and uv hand out copies, as the engine does.</summary>
    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public int vertexCount => verts.Length;

        public Bounds bounds
        {
            get
            {
                if (verts.Length == 0)
                    return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 lo = verts[0], hi = verts[0];
                foreach (Vector3 v in verts)
                {
                    lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                    hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        /// <summary>Replaces this mesh with the given meshes' vertices put through their matrices, one after another.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>();
            var u = new List<Vector2>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null)
                    continue;
                Vector3[] src = ci.mesh.verts;
                Vector2[] srcUv = ci.mesh.uvs;
                for (int i = 0; i < src.Length; i++)
                {
                    v.Add(ci.transform.MultiplyPoint3x4(src[i]));
                    u.Add(i < srcUv.Length ? srcUv[i] : Vector2.zero);
                }
            }
            verts = v.ToArray();
            uvs = u.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    /// <summary>Holds the object's mesh; mesh and sharedMesh are the same one here.</summary>
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    /// <summary>Playback state only: playing from Play until Stop.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float minDistance = 1f;
        private bool playing;

        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
        /// <summary>Master volume of everything heard.</summary>
        public static float volume = 1f;
    }

    /// <summary>Counts the particles it was asked to emit.</summary>
    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;

        public int particleCount { get; private set; }

        public void Emit(int count) => particleCount += count;
    }

    /// <summary>
    /// The current state's clock: Play or SetTrigger starts a state whose normalizedTime rises from
    /// 0 by 1 per second of frames while the animator is enabled.
    /// </summary>
    public class Animator : Behaviour
    {
        private float time;

        public void Play(string stateName) => time = 0;
        public void SetTrigger(string name) => time = 0;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(time);

        internal static void Advance(float dt)
        {
            foreach (Animator a in Object.FindObjectsOfType<Animator>())
                if (a.enabled)
                    a.time += dt;
        }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float normalizedTime)
        {
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }
    }

    /// <summary>Editor drawing: the calls are taken and dropped.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }

    /// <summary>Post-processing volume: holds the profile in use.</summary>
    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        private static RenderPipelineAsset asset;

        /// <summary>The project's pipeline asset: a Universal one unless a host sets another.</summary>
        public static RenderPipelineAsset renderPipelineAsset
        {
            get
            {
                if (asset == null)
                    asset = ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>();
                return asset;
            }
            set => asset = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale = 1f;
    }

    public class UniversalAdditionalCameraData : Behaviour
    {
        public AntialiasingMode antialiasing = AntialiasingMode.None;
    }

    public static class UniversalCameraExtensions
    {
        /// <summary>The camera's extra data component, added on first use.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            if (data == null)
                data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }
}

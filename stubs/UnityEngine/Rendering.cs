// Stand-in for the Unity engine: meshes, renderers, materials, sprites, textures, the camera (looking
// straight down), box colliders and raycasts, particles and audio. They hold their values and draw or
// sound nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        public Rendering.IndexFormat indexFormat { get; set; }

        public Vector3[] vertices
        {
            get => m_Vertices;
            set
            {
                if (value.Length > 65535 && indexFormat == Rendering.IndexFormat.UInt16)
                {
                    Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices with a 16 bit index format.");
                    return;
                }
                m_Vertices = value;
            }
        }
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        /// <summary>
        /// This is empty, so no normals are computed. Unity's version derives them from the
        /// triangles.
        /// </summary>
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, whereas Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader ? shader.name : "Material"; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        MaterialPropertyBlock block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored, unlike Unity, which makes a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Camera : Behaviour
    {
        /// <summary>Half the height of the view, in world units.</summary>
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (var go in Engine.AllActive())
                {
                    if (go.CompareTag("MainCamera") && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                }
                return null;
            }
        }

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        /// <summary>
        /// Both conversions assume an orthographic camera looking straight down along -y and ignore
        /// its rotation. Unity uses the camera's actual transform and projection.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + (pos.x - Screen.width / 2f) * UnitsPerPixel, p.y, p.z + (pos.y - Screen.height / 2f) * UnitsPerPixel), Vector3.down);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) / UnitsPerPixel + Screen.width / 2f, (position.z - p.z) / UnitsPerPixel + Screen.height / 2f, p.y - position.y);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Only enabled BoxColliders are tested, as axis-aligned boxes at the position plus center
        /// with an unscaled size. Unity also handles other collider types, rotation and scale.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            foreach (var go in Engine.AllActive())
            {
                foreach (var box in go.GetComponents<BoxCollider>())
                {
                    if (!box.enabled) continue;
                    Vector3 c = go.transform.position + box.center, e = box.size * 0.5f;
                    if (Slab(origin.x, d.x, c.x - e.x, c.x + e.x, out float n1, out float f1) &&
                        Slab(origin.y, d.y, c.y - e.y, c.y + e.y, out float n2, out float f2) &&
                        Slab(origin.z, d.z, c.z - e.z, c.z + e.z, out float n3, out float f3))
                    {
                        float near = Mathf.Max(n1, Mathf.Max(n2, n3)), far = Mathf.Min(f1, Mathf.Min(f2, f3));
                        if (near <= far && far >= 0 && Mathf.Max(near, 0) < best)
                        {
                            best = Mathf.Max(near, 0);
                            hitInfo = new RaycastHit { collider = box };
                        }
                    }
                }
            }
            return best < float.MaxValue;
        }

        static bool Slab(float o, float d, float min, float max, out float near, out float far)
        {
            if (d == 0)
            {
                near = float.MinValue;
                far = float.MaxValue;
                return o >= min && o <= max;
            }
            float a = (min - o) / d, b = (max - o) / d;
            near = Mathf.Min(a, b);
            far = Mathf.Max(a, b);
            return true;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxCurve startLifetime => new MinMaxCurve { constant = system.startLifetime };
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emitting; set => system.emitting = value; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color startColor { get; set; }
        }

        public float startLifetime = 1f;
        [SerializeField] bool emitting = true;

        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };

        /// <summary>
        /// Both do nothing here, whereas Unity's versions start and spawn particles.
        /// </summary>
        public void Play() { }
        public void Emit(EmitParams emitParams, int count) { }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        float playUntil = float.MinValue;

        public bool isPlaying => clip && Time.unscaledTime < playUntil;

        public void Play() => playUntil = clip ? Time.unscaledTime + clip.length : float.MinValue;
        public void Stop() => playUntil = float.MinValue;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

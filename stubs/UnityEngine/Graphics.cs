// Stand-in for Unity's graphics, audio and value types (Material, Shader, Renderer, Camera,
// AudioSource, vectors, colours): they keep the values the project sets; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        DontSaveInEditor = 4,
        DontSaveInBuild = 16,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static implicit operator Color(Color32 c) => new Color { r = c.r / 255f, g = c.g / 255f, b = c.b / 255f, a = c.a / 255f };
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Texture : Object { }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_dicIds = new Dictionary<string, int>();

        /// <summary>
        /// Any name gives a new shader here, whereas Unity's Shader.Find returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (s_dicIds)
            {
                if (!s_dicIds.TryGetValue(name, out int id)) s_dicIds[name] = id = s_dicIds.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, int> m_dicInts = new Dictionary<int, int>();
        public Shader shader;
        /// <summary>
        /// Fixed at 2000 here; in Unity, a new material takes its render queue from its shader.
        /// </summary>
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            m_dicInts = new Dictionary<int, int>(source.m_dicInts);
        }

        public void SetInt(int nameID, int value) => m_dicInts[nameID] = value;
        public int GetInt(int nameID) => m_dicInts.TryGetValue(nameID, out int value) ? value : 0;

        protected override Object Clone() => new Material(this);
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        private readonly HashSet<Material> m_instances = new HashSet<Material>();
        public int sortingOrder;
        public string sortingLayerName = "Default";

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }

        /// <summary>
        /// The renderer's own copies: each shared material not yet copied for this renderer is
        /// instantiated and takes its slot, as Unity does.
        /// </summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                {
                    if (!m_materials[i] || m_instances.Contains(m_materials[i])) continue;
                    Material instance = Instantiate(m_materials[i]);
                    instance.name = m_materials[i].name + " (Instance)";
                    m_instances.Add(instance);
                    m_materials[i] = instance;
                }
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Camera.main below takes the first enabled, active camera from this list without checking
        /// tags, whereas Unity returns only a camera tagged MainCamera.
        /// </summary>
        private static readonly List<Camera> s_cameras = new List<Camera>();
        public float orthographicSize = 5f;
        public float aspect;

        public Camera() { s_cameras.Add(this); }

        /// <summary>
        /// The first enabled camera.
        /// </summary>
        public static Camera main => s_cameras.FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy);
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool mute;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, even with no clip, whereas Unity clears it when
        /// playback ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip clip) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8,
    }
}

namespace UnityEngine.Internal
{
    [AttributeUsage(AttributeTargets.All)]
    public class ExcludeFromDocsAttribute : Attribute { }
}

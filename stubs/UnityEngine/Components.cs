// Stand-in for Unity's rendering, light, animation, audio and particle components (not Unity's code): they keep the values set on them; nothing is drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Here mesh is the shared mesh itself, so edits made through it reach every filter that
        /// shares that mesh. Unity's mesh getter instead gives this filter its own copy on first
        /// access.
        /// </summary>
        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        // Each renderer makes its own material on first access; a clone makes its own.
        [System.NonSerialized] private Material instance;

        public Material material
        {
            get => instance ?? (instance = new Material(Shader.Find("Standard")));
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset = new Vector2(0, 0);

        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void SetTexture(string propertyName, Texture texture) => textures[propertyName] = texture;

        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
    }

    public class Shader : Object
    {
        // No shaders are compiled here: any name gives a blank placeholder.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Width, height and depth are ignored and not stored, unlike Unity's RenderTexture, which
        /// exposes them as properties.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
        }
    }

    public enum LightShadows
    {
        None,
        Soft
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float shadowStrength = 1f;
        public LightShadows shadows = LightShadows.None;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Play only sets the flag, and it stays true until Stop. Unity's isPlaying turns false by
        /// itself once a non-looping clip has finished.
        /// </summary>
        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class Sprite : Object
    {
    }

    public class CharacterController : Component
    {
    }

    public class ParticleSystem : Component
    {
        // The modules are handles: they read and write these fields, as Unity's modules do.
        private MinMaxGradient startColor = Color.white;
        private MinMaxCurve rateOverTime = 10f;
        private MinMaxCurve velocityX;
        private MinMaxCurve velocityZ;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void Clear()
        {
            // No particles are simulated, so there are none to clear.
        }

        public struct MinMaxCurve
        {
            public float constant;
            public float constantMin;
            public float constantMax;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => system.startColor;
                set => system.startColor = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get => system.rateOverTime;
                set => system.rateOverTime = value;
            }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve x
            {
                get => system.velocityX;
                set => system.velocityX = value;
            }

            public MinMaxCurve z
            {
                get => system.velocityZ;
                set => system.velocityZ = value;
            }
        }
    }
}

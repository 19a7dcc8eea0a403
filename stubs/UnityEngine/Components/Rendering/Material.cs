// Stand-in for the engine's Shader, Material and MaterialPropertyBlock: named shaders, a stable property id table and materials holding their property values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<int, Color> GlobalColors = new Dictionary<int, Color>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // One shader object per name, created on first request.
        public static Shader Find(string name)
        {
            // A name that is not stored, or whose shader was destroyed, gets a new shader here,
            // unlike Unity, whose Shader.Find returns null when no shader has that name.
            if (!Shaders.TryGetValue(name, out Shader shader) || !shader)
            {
                shader = new Shader(name);
                Shaders[name] = shader;
            }
            return shader;
        }

        // Ids are handed out in request order and never change for a name.
        public static int PropertyToID(string name)
        {
            if (!PropertyIds.TryGetValue(name, out int id))
            {
                id = PropertyIds.Count + 1;
                PropertyIds.Add(name, id);
            }
            return id;
        }

        public static void SetGlobalColor(int nameID, Color value)
        {
            GlobalColors[nameID] = value;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        // Set when a renderer made this copy for its own use (Renderer.material).
        internal Renderer instanceOwner;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; }

        public Texture mainTexture { get; set; }

        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

        public Vector2 mainTextureOffset { get; set; }

        // 2000 is the engine's default geometry queue.
        public int renderQueue { get; set; } = 2000;

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            return floats.TryGetValue(nameID, out float value) ? value : 0f;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): renderers, materials, shaders, sprites and meshes.
// They hold their values and draw nothing. Instantiate copies their fields, except the material or mesh
// copy a renderer or filter made for itself ([NonSerialized]): the clone makes its own, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Renderers and filters here only keep values. Reading material or mesh swaps in a private
    /// copy. DefaultMaterial gives sprite and particle renderers one shared material per class,
    /// built from Shader.Find. Material keeps each kind of property in its own dictionary keyed by
    /// name, so copying a material copies those dictionaries.
    /// </summary>
    public class Renderer : Component
    {
        static readonly List<string> sortingLayers = new List<string> { "Default" };

        public bool enabled = true;
        public Material sharedMaterial;
        public int sortingOrder;
        int sortingLayer;
        MaterialPropertyBlock propertyBlock;
        [NonSerialized] Material instance;  // the copy this renderer made or was given

        // As Unity: the first read makes a copy of the shared material for this renderer alone.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, instance))
                {
                    instance = new Material(sharedMaterial);
                    instance.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = instance;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = instance = value;
            }
        }

        // Sorting layers are numbered in the order their names are first used; "Default" is 0.
        public int sortingLayerID
        {
            get { return sortingLayer; }
            set { sortingLayer = value; }
        }

        public string sortingLayerName
        {
            get { return sortingLayer < sortingLayers.Count ? sortingLayers[sortingLayer] : "Default"; }
            set
            {
                if (!sortingLayers.Contains(value))
                    sortingLayers.Add(value);
                sortingLayer = sortingLayers.IndexOf(value);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = properties == null ? null : properties.Copy();
        }

        internal static Material DefaultMaterial(ref Material cache, string name, string shader)
        {
            if (cache == null)
            {
                cache = new Material(Shader.Find(shader));
                cache.name = name;
            }
            return cache;
        }
    }

    public class SpriteRenderer : Renderer
    {
        static Material spritesDefault;

        public Sprite sprite;
        public Color color = Color.white;

        public SpriteRenderer()
        {
            sharedMaterial = DefaultMaterial(ref spritesDefault, "Sprites-Default", "Sprites/Default");
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        static Material particleDefault;

        public ParticleSystemRenderer()
        {
            sharedMaterial = DefaultMaterial(ref particleDefault, "Default-Particle", "Particles/Alpha Blended Premultiply");
        }
    }

    public class MeshFilter : Component
    {
        Mesh sharedMesh;
        [NonSerialized] Mesh instance;

        // As Unity: the first read makes a copy of the shared mesh for this filter alone.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ReferenceEquals(sharedMesh, instance))
                {
                    instance = new Mesh { vertices = sharedMesh.vertices, uv = sharedMesh.uv, triangles = sharedMesh.triangles };
                    instance.name = sharedMesh.name + " Instance";
                    sharedMesh = instance;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = instance = value;
            }
        }
    }

    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        int[] triangleArray = new int[0];

        // Getters return copies, as Unity does.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = (Vector2[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set { triangleArray = (int[])value.Clone(); }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// In this stub rect, pivot and pixelsPerUnit are ignored and only the texture is stored,
        /// unlike Unity, whose sprite keeps its rect, pivot and pixels per unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // Every name is found; the same name gives the same shader.
        public static Shader Find(string name)
        {
            // Unity returns null for a shader it does not have; here an unknown name makes a new
            // shader and caches it under that name.
            Shader shader;
            if (!shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                shaders[name] = shader;
            }
            return shader;
        }
    }

    // Properties are kept by name. A property exists once it is set (here or on the material copied from);
    // "_Color" and "_MainTex" exist always, as every sprite shader declares them. Unset colours read white.
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get
            {
                Texture texture;
                return textures.TryGetValue("_MainTex", out texture) ? texture : null;
            }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get
            {
                Vector2 offset;
                return offsets.TryGetValue("_MainTex", out offset) ? offset : Vector2.zero;
            }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get
            {
                Vector2 scale;
                return scales.TryGetValue("_MainTex", out scale) ? scale : Vector2.one;
            }
            set { scales["_MainTex"] = value; }
        }

        public bool HasProperty(string name)
        {
            return name == "_Color" || name == "_MainTex" || colors.ContainsKey(name) || floats.ContainsKey(name)
                || textures.ContainsKey(name) || offsets.ContainsKey(name) || scales.ContainsKey(name);
        }

        public Color GetColor(string name)
        {
            Color color;
            return colors.TryGetValue(name, out color) ? color : Color.white;
        }

        public void SetColor(string name, Color color)
        {
            colors[name] = color;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetTexture(string name, Texture texture)
        {
            textures[name] = texture;
        }

        public void SetTextureOffset(string name, Vector2 offset)
        {
            offsets[name] = offset;
        }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Clear()
        {
            values.Clear();
        }

        public void SetFloat(string name, float value)
        {
            values[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            values[name] = value;
        }

        internal MaterialPropertyBlock Copy()
        {
            MaterialPropertyBlock copy = new MaterialPropertyBlock();
            foreach (KeyValuePair<string, object> pair in values)
                copy.values[pair.Key] = pair.Value;
            return copy;
        }
    }
}

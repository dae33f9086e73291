// Stand-in for Unity's shaders, materials, renderers and meshes: Shader (by name), Material (named properties kept and
// readable), Renderer/MeshRenderer/SkinnedMeshRenderer/SpriteRenderer (shared materials, per-renderer material copy,
// sorting), Mesh (vertices, RecalculateNormals), MeshFilter (per-object mesh copy), TextMesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        // The renderer whose own copy this is (made by Renderer.material).
        internal Renderer owner;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            name = source.name;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        T Get<T>(string name, T fallback) => properties.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f));
        public void SetMatrix(string name, Matrix4x4 value) => properties[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);

        protected internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy.properties = new Dictionary<string, object>(properties);
            copy.owner = null;
            return copy;
        }
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // This renderer's own copy of its first material, made on first use; sharedMaterial then returns the copy.
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (m is null || ReferenceEquals(m.owner, this)) return m;
                var copy = new Material(m) { name = m.name + " (Instance)", owner = this };
                sharedMaterial = copy;
                return copy;
            }
            set
            {
                sharedMaterial = value;
                if (!(value is null)) value.owner = this;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        // A SpriteRenderer comes with Unity's default sprite material.
        public SpriteRenderer()
        {
            sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default", renderQueue = 3000 };
        }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        // The MeshFilter whose own copy this is (made by MeshFilter.mesh).
        internal MeshFilter owner;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }

        // Normals only matter to a renderer, which the stand-in does not have.
        public void RecalculateNormals() { }

        internal Mesh Copy() => new Mesh { verts = verts, name = name + " Instance" };

        protected internal override Object CloneObject() => Copy();
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // This object's own copy of the shared mesh, made on first use; it also becomes the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!(sharedMesh is null) && ReferenceEquals(sharedMesh.owner, this)) return sharedMesh;
                Mesh own = sharedMesh is null ? new Mesh() : sharedMesh.Copy();
                own.owner = this;
                sharedMesh = own;
                return own;
            }
            set
            {
                sharedMesh = value;
                if (!(value is null)) value.owner = this;
            }
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}

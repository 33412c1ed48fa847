// Stand-in for Unity's renderers and materials: the values the game sets and reads; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>As in Unity, reading material gives the renderer its own copy of the shared material.</summary>
        public Material material
        {
            get => _material != null && _material == sharedMaterial ? _material : (_material = sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial));
            set => _material = sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public static class Resources
    {
        /// <summary>Answers from the asset catalog, like Addressables; a missing path gives null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            try
            {
                return (T)AddressableAssets.Addressables.LoadAsset(path, typeof(T));
            }
            catch (AddressableAssets.InvalidKeyException)
            {
                return null;
            }
        }
    }

}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

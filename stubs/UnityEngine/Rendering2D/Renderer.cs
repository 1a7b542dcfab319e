// Stand-in for UnityEngine's renderers (Renderer, SpriteRenderer, MeshRenderer): plain code, not the engine; nothing is drawn.
namespace UnityEngine
{
    /// <summary>What a renderer would draw with; only kept, never drawn.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material material { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }

        /// <summary>Drawn if enabled and on an active object (nothing is drawn; the host may show it).</summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }
}

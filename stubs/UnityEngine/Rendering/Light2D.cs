// Stand-in for the Universal Render Pipeline's 2D light (color, intensity, point light radius): plain code, not the engine; nothing is lit.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public Color color = Color.white;

        public float intensity = 1f;

        public float pointLightOuterRadius = 1f;
    }
}

// Stand-in for the Universal Render Pipeline's post-processing overrides (color adjustments, chromatic aberration): plain code, not the engine.
namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        /// <summary>Exposure change in EV (0: none).</summary>
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    /// <summary>Chromatic aberration; src only switches it on and off (active).</summary>
    public sealed class ChromaticAberration : VolumeComponent
    {
    }
}

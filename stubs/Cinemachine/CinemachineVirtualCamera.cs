// Stand-in for Cinemachine's virtual camera and its noise component (lens field of view, shake gains): plain code, not the package.
using UnityEngine;

namespace Cinemachine
{
    /// <summary>The lens of a virtual camera; a struct field, so callers change it in place (m_Lens.FieldOfView += x).</summary>
    public struct LensSettings
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float FieldOfView;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };

        /// <summary>The pipeline component of that type: here, the component of that type on the camera's own object (or null).</summary>
        public T GetCinemachineComponent<T>() where T : Component => GetComponent<T>();
    }

    /// <summary>Camera noise (shake): kept values only, nothing moves. No shake until a gain is set.</summary>
    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float m_AmplitudeGain;

        public float m_FrequencyGain = 1f;
    }
}

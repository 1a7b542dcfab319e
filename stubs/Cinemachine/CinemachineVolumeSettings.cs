// Stand-in for Cinemachine's post-processing extension (the volume profile a virtual camera applies): plain code, not the package.
using UnityEngine;
using UnityEngine.Rendering;

namespace Cinemachine.PostFX
{
    public class CinemachineVolumeSettings : MonoBehaviour
    {
        public VolumeProfile m_Profile;
    }
}

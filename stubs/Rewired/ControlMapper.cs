// Stand-in for Rewired's ControlMapper (the remapping screen component; src only names the type): plain code, not the package.
using UnityEngine;

namespace Rewired.Extras.ControlMapper.Scripts
{
    public class ControlMapper : MonoBehaviour
    {
    }
}

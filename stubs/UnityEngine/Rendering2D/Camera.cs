// Stand-in for UnityEngine's Camera: a component that is on or off; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}

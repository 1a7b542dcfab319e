// Stand-in for UnityEngine's 2D physics: the host's physics step hook (runs after each FixedUpdate step).
namespace UnityEngine
{
    public static partial class EngineHost
    {
        static partial void StepPhysics(float dt) => Physics2D.Simulate(dt);
    }
}

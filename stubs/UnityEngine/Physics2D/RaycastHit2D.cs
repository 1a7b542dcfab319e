// Stand-in for UnityEngine's RaycastHit2D (result of a 2D physics query): plain code, not the engine.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }

        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;

        // True when the query hit something, as in Unity.
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
}

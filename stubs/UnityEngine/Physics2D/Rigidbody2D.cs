// Stand-in for UnityEngine's Rigidbody2D, ForceMode2D and RigidbodyConstraints2D: plain code, not the engine.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = FreezePositionX | FreezePositionY,
        FreezeAll = FreezePositionX | FreezePositionY | FreezeRotation,
    }

    public class Rigidbody2D : Component
    {
        private float _mass = 1f;

        // Runtime state, not copied by Instantiate (a clone starts at rest).
        [System.NonSerialized]
        private Vector2 _velocity;
        [System.NonSerialized]
        private Vector2 _pendingForce;

        public float gravityScale = 1f;
        // Linear drag: the velocity is divided by (1 + drag x step) on each physics step.
        public float drag;
        public float inertia = 1f;
        public RigidbodyConstraints2D constraints = RigidbodyConstraints2D.None;

        public Vector2 velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        public float mass
        {
            get => _mass;
            set => _mass = value < 0.0001f ? 0.0001f : value;
        }

        public Vector2 position
        {
            get => transform.position;
            set
            {
                var p = transform.position;
                transform.position = new Vector3(value.x, value.y, p.z);
            }
        }

        // Force: kept and applied over the next physics step; Impulse: changes the velocity at once.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                velocity += force / _mass;
            }
            else
            {
                _pendingForce += force;
            }
        }

        internal Vector2 TakePendingForce()
        {
            var f = _pendingForce;
            _pendingForce = Vector2.zero;
            return f;
        }
    }
}

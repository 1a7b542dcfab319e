// Stand-in for UnityEngine's 2D colliders (Collider2D, BoxCollider2D, CircleCollider2D): plain code, not the engine.
namespace UnityEngine
{
    // The world-space form of a collider: an axis-aligned box or a circle.
    internal struct Shape2D
    {
        public bool IsCircle;
        public float CenterX;
        public float CenterY;
        public float HalfX;
        public float HalfY;
        public float Radius;

        public float MinX => CenterX - HalfX;
        public float MaxX => CenterX + HalfX;
        public float MinY => CenterY - HalfY;
        public float MaxY => CenterY + HalfY;

        public static Shape2D Box(float cx, float cy, float hx, float hy)
        {
            return new Shape2D { IsCircle = false, CenterX = cx, CenterY = cy, HalfX = hx, HalfY = hy };
        }

        public static Shape2D Circle(float cx, float cy, float r)
        {
            return new Shape2D { IsCircle = true, CenterX = cx, CenterY = cy, HalfX = r, HalfY = r, Radius = r };
        }

        public Shape2D Shifted(float dx, float dy)
        {
            var s = this;
            s.CenterX += dx;
            s.CenterY += dy;
            return s;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        // The Rigidbody2D on this object or on the nearest parent that has one.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal abstract Shape2D WorldShape();

        // Where the offset lands in the world: it turns and scales with the transform (a flip mirrors it).
        internal void WorldCenter(out float cx, out float cy)
        {
            var t = transform;
            var p = t.position;
            var s = t.lossyScale;
            var r = t.right;
            var u = t.up;
            var ox = offset.x * s.x;
            var oy = offset.y * s.y;
            cx = p.x + r.x * ox + u.x * oy;
            cy = p.y + r.y * ox + u.y * oy;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Shape2D WorldShape()
        {
            WorldCenter(out var cx, out var cy);
            var t = transform;
            var s = t.lossyScale;
            var r = t.right;
            var u = t.up;
            var hx = System.Math.Abs(size.x * s.x) * 0.5f;
            var hy = System.Math.Abs(size.y * s.y) * 0.5f;
            // The axis-aligned box around the turned box (exact for turns by multiples of 90 degrees).
            var ex = System.Math.Abs(r.x) * hx + System.Math.Abs(u.x) * hy;
            var ey = System.Math.Abs(r.y) * hx + System.Math.Abs(u.y) * hy;
            return Shape2D.Box(cx, cy, ex, ey);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D WorldShape()
        {
            WorldCenter(out var cx, out var cy);
            var s = transform.lossyScale;
            var scale = System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.y));
            return Shape2D.Circle(cx, cy, System.Math.Abs(radius) * scale);
        }
    }
}

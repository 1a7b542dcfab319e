// Stand-in for Unity.Mathematics (math.abs, math.sign, quaternion.identity): plain code, not the package.
// Unity.Mathematics names its types in lower case.
#pragma warning disable CS8981

namespace Unity.Mathematics
{
    public static class math
    {
        public static float abs(float x) => System.Math.Abs(x);

        /// <summary>-1, 0 or 1 (0 for 0, unlike Mathf.Sign).</summary>
        public static float sign(float x) => x > 0f ? 1f : x < 0f ? -1f : 0f;
    }

    public struct quaternion
    {
        private readonly float _x;
        private readonly float _y;
        private readonly float _z;
        private readonly float _w;

        private quaternion(float x, float y, float z, float w)
        {
            _x = x;
            _y = y;
            _z = z;
            _w = w;
        }

        public static quaternion identity => new quaternion(0f, 0f, 0f, 1f);

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q._x, q._y, q._z, q._w);
    }
}

using System;
using System.Globalization;


namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// A direction or offset in 3D space with float components (12 bytes, unmanaged).
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// A vector with NaN components, used where no vector exists.
        /// </summary>
        public static readonly Vector3 Invalid = new Vector3(float.NaN, float.NaN, float.NaN);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// The vector that runs from <paramref name="from"/> to <paramref name="to"/> (to - from).
        /// </summary>
        public Vector3(Point3 from, Point3 to)
        {
            x = to.x - from.x;
            y = to.y - from.y;
            z = to.z - from.z;
        }

        /// <summary>
        /// True when no component is NaN or infinite.
        /// </summary>
        public bool IsValid()
        {
            return float.IsFinite(x) && float.IsFinite(y) && float.IsFinite(z);
        }

        /// <summary>
        /// The cross product this x v.
        /// </summary>
        public Vector3 CrossProduct(Vector3 v)
        {
            return new Vector3(
                y * v.z - z * v.y,
                z * v.x - x * v.z,
                x * v.y - y * v.x);
        }

        /// <summary>
        /// The dot product this · v.
        /// </summary>
        public float DotProduct(Vector3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        /// <summary>
        /// The Euclidean length.
        /// </summary>
        public float Length()
        {
            return (float)Math.Sqrt((double)x * x + (double)y * y + (double)z * z);
        }

        /// <summary>
        /// This vector scaled to length 1; the zero vector stays zero.
        /// </summary>
        public Vector3 ToNormalized()
        {
            double len = Math.Sqrt((double)x * x + (double)y * y + (double)z * z);
            if (len == 0)
                return this;
            return new Vector3((float)(x / len), (float)(y / len), (float)(z / len));
        }

        public bool Equals(Vector3 other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}, {2}]", x, y, z);
        }
    }
}

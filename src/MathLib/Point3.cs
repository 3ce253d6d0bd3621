using System;
using System.Globalization;


namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// A point in 3D space with float coordinates (12 bytes, unmanaged).
    /// </summary>
    public struct Point3 : IEquatable<Point3>
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// The origin.
        /// </summary>
        public static readonly Point3 Zero = new Point3(0, 0, 0);

        /// <summary>
        /// A point with NaN coordinates, used where no point exists.
        /// </summary>
        public static readonly Point3 Invalid = new Point3(float.NaN, float.NaN, float.NaN);

        public Point3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// True when no coordinate is NaN or infinite.
        /// </summary>
        public bool IsValid()
        {
            return float.IsFinite(x) && float.IsFinite(y) && float.IsFinite(z);
        }

        /// <summary>
        /// The vector from the origin to this point.
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        public static Point3 operator +(Point3 a, Point3 b)
        {
            return new Point3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Point3 operator -(Point3 a, Point3 b)
        {
            return new Point3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public bool Equals(Point3 other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        }

        public override bool Equals(object obj)
        {
            return obj is Point3 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
        }
    }
}

namespace QUADATO.Harness.MathLib.Geometries
{
    /// <summary>
    /// A ray from an origin along a direction; points are Origin + t * Direction.
    /// </summary>
    public struct Ray
    {
        public Ray(Point3 origin, Vector3 direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Point3 Origin { get; }

        public Vector3 Direction { get; }

        /// <summary>
        /// The point Origin + t * Direction.
        /// </summary>
        public Point3 GetPointOnRay(float t)
        {
            return new Point3(Origin.x + t * Direction.x, Origin.y + t * Direction.y, Origin.z + t * Direction.z);
        }

        /// <summary>
        /// Where the lines of the two rays come closest: the result's Origin is the point on this
        /// ray's line nearest to the other line, and its Direction runs from there to the nearest
        /// point on the other line (zero when they meet). Parallel or degenerate rays give a ray
        /// with an invalid Origin and Direction.
        /// </summary>
        public Ray Intersects(Ray other)
        {
            Vector3 d1 = Direction;
            Vector3 d2 = other.Direction;
            double w0x = (double)Origin.x - other.Origin.x;
            double w0y = (double)Origin.y - other.Origin.y;
            double w0z = (double)Origin.z - other.Origin.z;

            double a = (double)d1.x * d1.x + (double)d1.y * d1.y + (double)d1.z * d1.z;
            double b = (double)d1.x * d2.x + (double)d1.y * d2.y + (double)d1.z * d2.z;
            double c = (double)d2.x * d2.x + (double)d2.y * d2.y + (double)d2.z * d2.z;
            double d = d1.x * w0x + d1.y * w0y + d1.z * w0z;
            double e = d2.x * w0x + d2.y * w0y + d2.z * w0z;
            double denom = a * c - b * b;

            // Parallel lines (or a zero direction) have no single closest pair of points.
            if (!(denom > 1e-12 * a * c) || a == 0 || c == 0)
                return new Ray(Point3.Invalid, Vector3.Invalid);

            double s = (b * e - c * d) / denom;
            double t = (a * e - b * d) / denom;

            var p = new Point3(
                (float)(Origin.x + s * d1.x),
                (float)(Origin.y + s * d1.y),
                (float)(Origin.z + s * d1.z));
            var q = new Point3(
                (float)(other.Origin.x + t * d2.x),
                (float)(other.Origin.y + t * d2.y),
                (float)(other.Origin.z + t * d2.z));
            return new Ray(p, new Vector3(p, q));
        }
    }
}

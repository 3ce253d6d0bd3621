using System.Globalization;


namespace QUADATO.Harness.MathLib.Geometries
{
    /// <summary>
    /// A sphere given by its centre and radius (used as a bounding volume).
    /// </summary>
    public struct Sphere
    {
        public Point3 Center;
        public float Radius;

        public Sphere(Point3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>
        /// True when the centre is valid and the radius is finite and not negative.
        /// </summary>
        public bool IsValid()
        {
            return Center.IsValid() && float.IsFinite(Radius) && Radius >= 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "center={0}, radius={1}", Center, Radius);
        }
    }
}

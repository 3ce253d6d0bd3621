using System.Globalization;


namespace QUADATO.Harness.MathLib.Geometries
{
    /// <summary>
    /// An axis-aligned box given by its minimum and maximum corners.
    /// </summary>
    public struct Box
    {
        public Point3 Min;
        public Point3 Max;

        public Box(Point3 min, Point3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// True when both corners are valid and Min is not above Max on any axis.
        /// </summary>
        public bool IsValid()
        {
            return Min.IsValid() && Max.IsValid()
                && Min.x <= Max.x && Min.y <= Max.y && Min.z <= Max.z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "min={0}, max={1}", Min, Max);
        }
    }
}

namespace QUADATO.Harness.MathLib.DataHolders
{
    /// <summary>
    /// The values that define a circular arc: centre, radius, and start and end angles.
    /// </summary>
    public struct ArcVals
    {
        public Point3 Center;
        public float Radius;
        public double Start;
        public double End;
    }
}

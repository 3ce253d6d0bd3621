namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// A point in 2D with float coordinates.
    /// </summary>
    public struct Point2
    {
        public float x;
        public float y;

        public Point2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

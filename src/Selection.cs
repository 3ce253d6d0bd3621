namespace QUADATO.Harness.Hoops
{
    /// <summary>
    /// One picked item of Hoops3d.ComputeSelection: the segment that owns the picked geometry.
    /// </summary>
    public struct Selection
    {
        public Segment segment;
    }
}

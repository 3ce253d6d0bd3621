namespace QUADATO.Harness.MathLib.DataHolders
{
    /// <summary>
    /// A texture coordinate (u, v) of two floats (8 bytes, unmanaged).
    /// </summary>
    public struct TCoord
    {
        public float u;
        public float v;

        public TCoord(float u, float v)
        {
            this.u = u;
            this.v = v;
        }
    }
}

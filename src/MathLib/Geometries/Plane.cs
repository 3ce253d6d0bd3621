namespace QUADATO.Harness.MathLib.Geometries
{
    /// <summary>
    /// The plane A*x + B*y + C*z + D = 0.
    /// </summary>
    public struct Plane
    {
        public float A;
        public float B;
        public float C;
        public float D;

        public Plane(float a, float b, float c, float d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>
        /// The normal (A, B, C); points p on the plane satisfy Normal·p + Constant = 0.
        /// </summary>
        public Vector3 Normal
        {
            get { return new Vector3(A, B, C); }
        }

        /// <summary>
        /// The constant term D.
        /// </summary>
        public float Constant
        {
            get { return D; }
        }
    }
}

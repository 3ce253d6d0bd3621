namespace QUADATO.Harness.Hoops
{
    using global::QUADATO.Harness.Interop;

    using QUADATO.Harness.MathLib;

    public partial class Segment
    {
        public partial class _Texture
        {
            /// <summary>
            /// Gets the texture matrix in effect here: the owners' texture matrices down to this
            /// segment's, multiplied together.
            /// </summary>
            public Matrix4 NetMatrix
            {
                get
                {
                    var m = new float[16];
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Net_Texture_Matrix(path, m);
                    return HMatrix.FromArray(m);
                }
            }
        }
    }
}

namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// Converts between <see cref="Matrix4"/> and the engine's flat array of 16 floats (row-major).
    /// </summary>
    public static class HMatrix
    {
        /// <summary>
        /// A new array of the 16 elements in row-major order.
        /// </summary>
        public static float[] ToArray(Matrix4 m)
        {
            var result = new float[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    result[r * 4 + c] = m[r, c];
            return result;
        }

        /// <summary>
        /// The matrix of 16 floats given in row-major order.
        /// </summary>
        public static Matrix4 FromArray(float[] values)
        {
            return new Matrix4(values);
        }
    }
}

using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;


namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// A 4x4 float matrix, row-major, for row vectors (p' = p * M): the translation is in
    /// elements 12, 13 and 14 (row 3).
    /// </summary>
    public struct Matrix4
    {
        [InlineArray(16)]
        private struct Elements
        {
            private float _e0;
        }

        private Elements _m;

        /// <summary>
        /// A matrix of NaNs, used where no matrix exists.
        /// </summary>
        public static readonly Matrix4 Invalid = CreateInvalid();

        /// <summary>
        /// Builds the matrix from 16 floats in row-major order.
        /// </summary>
        public Matrix4(float[] values)
        {
            ArgumentNullException.ThrowIfNull(values);
            if (values.Length != 16)
                throw new ArgumentException("A matrix needs 16 values.", nameof(values));
            for (int i = 0; i < 16; i++)
                _m[i] = values[i];
        }

        /// <summary>
        /// The element at the given row and column (0..3 each).
        /// </summary>
        public float this[int row, int col]
        {
            get { return _m[Index(row, col)]; }
            set { _m[Index(row, col)] = value; }
        }

        /// <summary>
        /// True when no element is NaN or infinite.
        /// </summary>
        public bool IsValid()
        {
            for (int i = 0; i < 16; i++)
                if (!float.IsFinite(_m[i]))
                    return false;
            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            for (int r = 0; r < 4; r++)
            {
                if (r > 0)
                    sb.Append(' ');
                sb.Append('[');
                for (int c = 0; c < 4; c++)
                {
                    if (c > 0)
                        sb.Append(' ');
                    sb.Append(_m[r * 4 + c].ToString(CultureInfo.InvariantCulture));
                }
                sb.Append(']');
            }
            return sb.ToString();
        }

        private static int Index(int row, int col)
        {
            if ((uint)row > 3)
                throw new ArgumentOutOfRangeException(nameof(row));
            if ((uint)col > 3)
                throw new ArgumentOutOfRangeException(nameof(col));
            return row * 4 + col;
        }

        private static Matrix4 CreateInvalid()
        {
            var values = new float[16];
            Array.Fill(values, float.NaN);
            return new Matrix4(values);
        }
    }
}

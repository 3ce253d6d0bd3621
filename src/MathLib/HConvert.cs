using System;
using System.Buffers.Binary;
using QUADATO.Harness.MathLib.DataHolders;


namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// Converts arrays of points, vectors, texture coordinates, floats and ints to and from
    /// little-endian bytes. A byte count that is not a multiple of the element size drops the
    /// remainder; a null array gives an empty result.
    /// </summary>
    public static class HConvert
    {
        /// <summary>
        /// Points from 12 bytes each (x, y, z).
        /// </summary>
        public static Point3[] ConvertToPoint3Array(byte[] data)
        {
            return ByteArrayToPoint(data);
        }

        /// <summary>
        /// Vectors from 12 bytes each (x, y, z).
        /// </summary>
        public static Vector3[] ConvertToVector3Array(byte[] data)
        {
            return ByteArrayToVector(data);
        }

        /// <summary>
        /// 12 bytes per point (x, y, z).
        /// </summary>
        public static byte[] ConvertToByteArray(Point3[] points)
        {
            return PointToByteArray(points);
        }

        /// <summary>
        /// 12 bytes per vector (x, y, z).
        /// </summary>
        public static byte[] ConvertToByteArray(Vector3[] vectors)
        {
            if (vectors == null)
                return Array.Empty<byte>();
            var result = new byte[vectors.Length * 12];
            for (int i = 0; i < vectors.Length; i++)
            {
                Span<byte> span = result.AsSpan(i * 12);
                BinaryPrimitives.WriteSingleLittleEndian(span, vectors[i].x);
                BinaryPrimitives.WriteSingleLittleEndian(span.Slice(4), vectors[i].y);
                BinaryPrimitives.WriteSingleLittleEndian(span.Slice(8), vectors[i].z);
            }
            return result;
        }

        /// <summary>
        /// 12 bytes per point (x, y, z).
        /// </summary>
        public static byte[] PointToByteArray(Point3[] points)
        {
            if (points == null)
                return Array.Empty<byte>();
            var result = new byte[points.Length * 12];
            for (int i = 0; i < points.Length; i++)
            {
                Span<byte> span = result.AsSpan(i * 12);
                BinaryPrimitives.WriteSingleLittleEndian(span, points[i].x);
                BinaryPrimitives.WriteSingleLittleEndian(span.Slice(4), points[i].y);
                BinaryPrimitives.WriteSingleLittleEndian(span.Slice(8), points[i].z);
            }
            return result;
        }

        /// <summary>
        /// Points from 12 bytes each (x, y, z).
        /// </summary>
        public static Point3[] ByteArrayToPoint(byte[] data)
        {
            float[] f = ReadFloats(data, 3);
            var result = new Point3[f.Length / 3];
            for (int i = 0; i < result.Length; i++)
                result[i] = new Point3(f[i * 3], f[i * 3 + 1], f[i * 3 + 2]);
            return result;
        }

        /// <summary>
        /// Vectors from 12 bytes each (x, y, z).
        /// </summary>
        public static Vector3[] ByteArrayToVector(byte[] data)
        {
            float[] f = ReadFloats(data, 3);
            var result = new Vector3[f.Length / 3];
            for (int i = 0; i < result.Length; i++)
                result[i] = new Vector3(f[i * 3], f[i * 3 + 1], f[i * 3 + 2]);
            return result;
        }

        /// <summary>
        /// Texture coordinates from 8 bytes each (u, v).
        /// </summary>
        public static TCoord[] ByteArrayToTCoord(byte[] data)
        {
            float[] f = ReadFloats(data, 2);
            var result = new TCoord[f.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = new TCoord(f[i * 2], f[i * 2 + 1]);
            return result;
        }

        /// <summary>
        /// 4 bytes per float.
        /// </summary>
        public static byte[] FloatToByteArray(float[] data)
        {
            if (data == null)
                return Array.Empty<byte>();
            var result = new byte[data.Length * 4];
            for (int i = 0; i < data.Length; i++)
                BinaryPrimitives.WriteSingleLittleEndian(result.AsSpan(i * 4), data[i]);
            return result;
        }

        /// <summary>
        /// Floats from 4 bytes each.
        /// </summary>
        public static float[] ByteArrayToFloat(byte[] data)
        {
            return ReadFloats(data, 1);
        }

        /// <summary>
        /// Ints from 4 bytes each.
        /// </summary>
        public static int[] ByteArrayToInt32(byte[] data)
        {
            if (data == null)
                return Array.Empty<int>();
            var result = new int[data.Length / 4];
            for (int i = 0; i < result.Length; i++)
                result[i] = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(i * 4));
            return result;
        }

        // Reads whole groups of 'group' floats; trailing bytes that do not fill a group are dropped.
        private static float[] ReadFloats(byte[] data, int group)
        {
            if (data == null)
                return Array.Empty<float>();
            int count = data.Length / (4 * group) * group;
            var result = new float[count];
            for (int i = 0; i < count; i++)
                result[i] = BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(i * 4));
            return result;
        }
    }
}

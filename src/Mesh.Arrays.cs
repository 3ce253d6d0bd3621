using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;


namespace QUADATO.Harness.Hoops
{
    public partial class Mesh
    {
        #region Keyable Members

        // Serialize.
        public override void Serialize(BinaryWriter bw, Int32 chunkSizeInBytes)
        {
            // The vertex block, then the texture coordinate block (empty when the mesh has none),
            // each a byte length and the bytes, as Deserialize reads them.
            Int32 rows, columns;
            Single[] points;
            Module1.HC_Show_Mesh(_key, out rows, out columns, out points);
            Byte[] data = HConvert.PointToByteArray(Geometry.ToPoints(points));
            bw.Write(data.Length);
            bw.Write(data);

            data = HConvert.FloatToByteArray(Geometry.ToArray(this.GetTexCoordArray(rows * columns)));
            bw.Write(data.Length);
            bw.Write(data);
        }

        #endregion Keyable Members

        #region Protected methods

        /// <summary>
        /// Replaces count points from offset, in row order.
        /// </summary>
        protected void SetVertexArray(Point3[] points, Int32 offset, Int32 count)
        {
            if (points == null || count == 0)
                return;
            Point3[] part = new Point3[count];
            Array.Copy(points, part, count);
            Module1.HC_Edit_Mesh(_key, offset, count, Geometry.ToArray(part));
        }

        /// <summary>
        /// Sets count texture coordinates from offset; null removes them all.
        /// </summary>
        protected void SetTexCoordArray(TCoord[] tcoords, Int32 offset, Int32 count)
        {
            if (tcoords == null)
            {
                Int32 rows, columns;
                Single[] points;
                Module1.HC_Show_Mesh(_key, out rows, out columns, out points);
                Module1.HC_MUnSet_Vertex_Parameters(_key, 0, rows * columns);
                return;
            }
            if (count == 0)
                return;
            TCoord[] part = new TCoord[count];
            Array.Copy(tcoords, part, count);
            Module1.HC_MSet_Vertex_Parameters(_key, offset, count, 2, Geometry.ToArray(part));
        }

        #endregion Protected methods

        #region Private methods

        // The texture coordinates of all vertices; empty when none is set.
        private TCoord[] GetTexCoordArray(Int32 count)
        {
            Int32 width;
            Single[] parameters = new Single[count * 3];
            Module1.HC_MShow_Vertex_Parameters(_key, 0, count, out width, parameters);
            if (width < 2 || count == 0 || Single.IsNaN(parameters[0]))
                return new TCoord[0];
            TCoord[] tcoords = new TCoord[count];
            for (Int32 i = 0; i < count; i++)
                tcoords[i] = new TCoord(parameters[i * width], parameters[i * width + 1]);
            return tcoords;
        }

        #endregion Private methods
    }
}

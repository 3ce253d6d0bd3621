using System;
using System.Collections.Generic;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;


namespace QUADATO.Harness.Hoops
{
    public partial class Shell
    {
        #region Keyable Members

        // Serialize.
        public override void Serialize(BinaryWriter bw, Int32 chunkSizeInBytes)
        {
            // Vertices, faces, texture coordinates and normals, each a byte length and the bytes;
            // with a chunk size the data is fetched piece by piece, the bytes written are the same.
            Int32 pcount, flength;
            Module1.HC_Show_Shell_Size(_key, out pcount, out flength);

            // Vertex.
            bw.Write(pcount * 12);
            Int32 step = Step(chunkSizeInBytes, 12, pcount);
            for (Int32 i = 0; i < pcount; i += step)
                bw.Write(HConvert.PointToByteArray(this.GetVertexArray(i, Math.Min(step, pcount - i))));

            // Face.
            bw.Write(flength * 4);
            step = Step(chunkSizeInBytes, 4, flength);
            for (Int32 i = 0; i < flength; i += step)
                foreach (Int32 entry in this.GetFaceArray(i, Math.Min(step, flength - i)))
                    bw.Write(entry);

            // Texture coordinates, only when they are set.
            Int32 tcount = this.HasTexCoords(pcount) ? pcount : 0;
            bw.Write(tcount * 8);
            step = Step(chunkSizeInBytes, 8, tcount);
            for (Int32 i = 0; i < tcount; i += step)
                bw.Write(HConvert.FloatToByteArray(Geometry.ToArray(this.GetTexCoordArray(i, Math.Min(step, tcount - i)))));

            // Normal, only when one is set; vertices without one are written invalid.
            Int32 ncount = this.HasNormals(pcount) ? pcount : 0;
            bw.Write(ncount * 12);
            step = Step(chunkSizeInBytes, 12, ncount);
            for (Int32 i = 0; i < ncount; i += step)
                bw.Write(HConvert.ConvertToByteArray(this.GetNormalArray(i, Math.Min(step, ncount - i))));

            // LOD: the number of levels, then per level the count of entries, each its type
            // string and its own serialized data.
            Int32 nLod;
            Module1.HC_Show_Geometry_LOD_Count(_key, out nLod);
            bw.Write(nLod);
            for (Int32 level = 1; level <= nLod; level++)
            {
                List<Tuple<String, Int64>> entries = this.GetLOD(level);
                bw.Write(entries.Count);
                foreach (Tuple<String, Int64> entry in entries)
                {
                    bw.Write(entry.Item1);
                    Geometry g = Geometry.FromKey(entry.Item2);
                    g.Serialize(bw, chunkSizeInBytes);
                }
            }
        }

        #endregion Keyable Members

        #region Public methods

        /// <summary>
        /// Inserts a default item of the given type into the shell's LOD level and returns it.
        /// </summary>
        public Geometry InsertLOD(Int32 level, String type)
        {
            Module1.HC_Open_Geometry(_key);
            try
            {
                Module1.HC_Open_LOD(level);
                try
                {
                    return Geometry.Insert(type);
                }
                finally
                {
                    Module1.HC_Close_LOD();
                }
            }
            finally
            {
                Module1.HC_Close_Geometry();
            }
        }

        #endregion Public methods

        #region Protected methods

        protected Point3[] GetVertexArray(Int32 offset, Int32 count)
        {
            Single[] points;
            Int32[] faces;
            Module1.HC_Show_Shell(_key, out points, out faces);
            Point3[] all = Geometry.ToPoints(points);
            return Slice(all, offset, count);
        }

        /// <summary>
        /// Replaces count points from offset (points past the end are added); null removes every
        /// point from offset on.
        /// </summary>
        protected void SetVertexArray(Point3[] points, Int32 offset, Int32 count)
        {
            Int32 pcount, flength;
            Module1.HC_Show_Shell_Size(_key, out pcount, out flength);
            if (points == null)
            {
                if (pcount > offset)
                    Module1.HC_Edit_Shell_Points(_key, offset, pcount - offset, 0, new Single[0]);
                return;
            }
            Int32 ndelete = Math.Max(0, Math.Min(count, pcount - offset));
            Module1.HC_Edit_Shell_Points(_key, offset, ndelete, count, Geometry.ToArray(Slice(points, 0, count)));
        }

        protected Int32[] GetFaceArray(Int32 offset, Int32 count)
        {
            Single[] points;
            Int32[] faces;
            Module1.HC_Show_Shell(_key, out points, out faces);
            return Slice(faces ?? new Int32[0], offset, count);
        }

        /// <summary>
        /// Replaces the face list from entry offset on by count entries of flist (faces have
        /// different lengths, so the rest of the list cannot be kept); null removes it from
        /// offset on.
        /// </summary>
        protected void SetFaceArray(Int32[] flist, Int32 offset, Int32 count)
        {
            Int32 pcount, flength;
            Module1.HC_Show_Shell_Size(_key, out pcount, out flength);
            Int32 ndelete = Math.Max(0, flength - offset);
            if (flist == null)
                count = 0;
            Module1.HC_Edit_Shell_Faces(_key, offset, ndelete, count, count == 0 ? new Int32[0] : Slice(flist, 0, count));
        }

        protected TCoord[] GetTexCoordArray(Int32 offset, Int32 count)
        {
            Int32 width;
            Single[] parameters = new Single[count * 3];
            Module1.HC_MShow_Vertex_Parameters(_key, offset, count, out width, parameters);
            TCoord[] tcoords = new TCoord[count];
            for (Int32 i = 0; i < count; i++)
            {
                if (width >= 2)
                    tcoords[i] = new TCoord(parameters[i * width], parameters[i * width + 1]);
                else
                    tcoords[i] = new TCoord(Single.NaN, Single.NaN);
            }
            return tcoords;
        }

        /// <summary>
        /// Sets count texture coordinates from offset; null removes them from offset on.
        /// </summary>
        protected void SetTexCoordArray(TCoord[] tcoords, Int32 offset, Int32 count)
        {
            if (tcoords == null)
            {
                Int32 rest = this.PointCountFrom(offset);
                if (rest > 0)
                    Module1.HC_MUnSet_Vertex_Parameters(_key, offset, rest);
                return;
            }
            if (count > 0)
                Module1.HC_MSet_Vertex_Parameters(_key, offset, count, 2, Geometry.ToArray(Slice(tcoords, 0, count)));
        }

        /// <summary>
        /// The explicit vertex normals; invalid where a vertex has none.
        /// </summary>
        protected Vector3[] GetNormalArray(Int32 offset, Int32 count)
        {
            Single[] normals = new Single[count * 3];
            Module1.HC_MShow_Vertex_Normals(_key, offset, count, normals);
            return Geometry.ToVectors(normals);
        }

        /// <summary>
        /// Sets count vertex normals from offset; an invalid normal removes that vertex's normal,
        /// null removes them from offset on.
        /// </summary>
        protected void SetNormalArray(Vector3[] normals, Int32 offset, Int32 count)
        {
            if (normals == null)
            {
                Int32 rest = this.PointCountFrom(offset);
                if (rest > 0)
                    Module1.HC_MUnSet_Vertex_Normals(_key, offset, rest);
                return;
            }
            SetValid(normals, offset, count, Module1.HC_MSet_Vertex_Normals, Module1.HC_MUnSet_Vertex_Normals);
        }

        protected Vector3[] GetNetNormalArray(Int32 offset, Int32 count)
        {
            Single[] normals = new Single[count * 3];
            Module1.HC_MShow_Net_Vertex_Normals(_key, offset, count, normals);
            return Geometry.ToVectors(normals);
        }

        /// <summary>
        /// The explicit face normals; invalid where a face has none.
        /// </summary>
        protected Vector3[] GetFaceNormalArray(Int32 offset, Int32 count)
        {
            Single[] normals = new Single[count * 3];
            Module1.HC_MShow_Face_Normals(_key, offset, count, normals);
            return Geometry.ToVectors(normals);
        }

        /// <summary>
        /// Sets count face normals from offset; an invalid normal removes that face's normal,
        /// null removes them from offset on.
        /// </summary>
        protected void SetFaceNormalArray(Vector3[] normals, Int32 offset, Int32 count)
        {
            if (normals == null)
            {
                Int32 rest = this.GetFaceCount() - offset;
                if (rest > 0)
                    Module1.HC_MUnSet_Face_Normals(_key, offset, rest);
                return;
            }
            SetValid(normals, offset, count, Module1.HC_MSet_Face_Normals, Module1.HC_MUnSet_Face_Normals);
        }

        protected Vector3[] GetNetFaceNormalArray(Int32 offset, Int32 count)
        {
            Single[] normals = new Single[count * 3];
            Module1.HC_MShow_Net_Face_Normals(_key, offset, count, normals);
            return Geometry.ToVectors(normals);
        }

        protected Int32 GetFaceCount()
        {
            Int32 count;
            Module1.HC_Show_Shell_Face_Count(_key, out count);
            return count;
        }

        #endregion Protected methods

        #region Private methods

        // Get the face count of the first length entries of a face list; a negative count is a
        // hole in the face before it, not a face of its own.
        private static Int32 CountFaces(Int32[] flist, Int32 length)
        {
            Int32 faces = 0;
            for (Int32 i = 0; i < length; i += Math.Abs(flist[i]) + 1)
            {
                if (flist[i] > 0)
                    faces++;
            }
            return faces;
        }

        // The geometry of one LOD level, as (type, key) in insertion order.
        private List<Tuple<String, Int64>> GetLOD(Int32 level)
        {
            List<Tuple<String, Int64>> entries;
            Module1.HC_Open_Geometry(_key);
            try
            {
                Module1.HC_Open_LOD(level);
                try
                {
                    entries = FindContents(".", "geometry");
                }
                finally
                {
                    Module1.HC_Close_LOD();
                }
            }
            finally
            {
                Module1.HC_Close_Geometry();
            }
            return entries;
        }

        // True when any vertex has texture coordinates.
        private Boolean HasTexCoords(Int32 pcount)
        {
            if (pcount == 0)
                return false;
            foreach (TCoord t in this.GetTexCoordArray(0, pcount))
                if (!Single.IsNaN(t.u))
                    return true;
            return false;
        }

        // True when any vertex has an explicit normal.
        private Boolean HasNormals(Int32 pcount)
        {
            if (pcount == 0)
                return false;
            foreach (Vector3 n in this.GetNormalArray(0, pcount))
                if (n.IsValid())
                    return true;
            return false;
        }

        private Int32 PointCountFrom(Int32 offset)
        {
            Int32 pcount, flength;
            Module1.HC_Show_Shell_Size(_key, out pcount, out flength);
            return pcount - offset;
        }

        // Sets the valid vectors and removes the entries given as invalid.
        private void SetValid(Vector3[] normals, Int32 offset, Int32 count, Action<Int64, Int32, Int32, Single[]> set, Action<Int64, Int32, Int32> unset)
        {
            Int32 i = 0;
            while (i < count)
            {
                // Runs of valid and of invalid vectors each go in one call.
                Boolean valid = normals[i].IsValid();
                Int32 j = i;
                while (j < count && normals[j].IsValid() == valid)
                    j++;
                if (valid)
                    set(_key, offset + i, j - i, Geometry.ToArray(Slice(normals, i, j - i)));
                else
                    unset(_key, offset + i, j - i);
                i = j;
            }
        }

        // Elements per piece for a chunk size: everything when it is 0.
        private static Int32 Step(Int32 chunkSizeInBytes, Int32 elementSize, Int32 total)
        {
            if (chunkSizeInBytes <= 0)
                return Math.Max(total, 1);
            return Math.Max(chunkSizeInBytes / elementSize, 1);
        }

        private static T[] Slice<T>(T[] array, Int32 offset, Int32 count)
        {
            count = Math.Max(0, Math.Min(count, array.Length - offset));
            T[] part = new T[count];
            Array.Copy(array, offset, part, 0, count);
            return part;
        }

        #endregion Private methods
    }
}

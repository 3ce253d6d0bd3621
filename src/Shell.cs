/*
 * Wraps a native shell: a vertex list plus a face list in which each face is a vertex count
 * followed by that many vertex indices. It exposes the shell's vertices, faces, texture
 * coordinates, normals, and per-vertex, per-face and per-edge colours. Whole-array properties and
 * indexed get_/set_ methods forward to range methods that take an offset and a count. The
 * single-element setters open the shell and then one vertex, face or edge, apply the change, and
 * close them in reverse order. Deserialize restores vertices, faces, texture coordinates, normals
 * and LOD levels in that fixed order, either as single blocks or in pieces of a given byte size.
 */
using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;


namespace QUADATO.Harness.Hoops
{
    //--------------------------
    //   QUADATO.Harness.Hoops.Shell
    //--------------------------
    #region Shell

    public partial class Shell : VertexGeometry
    {
        #region Constructors

        /// <summary>
        /// Runs the vertex-geometry base constructor first, then checks that the key is a shell; if
        /// it is not, -1 is stored as the key.
        /// </summary>
        public Shell(Int64 key) : base(key) { Debug.Assert(IsShell()); if (!IsShell()) _key = -1; }

        #endregion Constructors

        #region Vertex

        #region Properties

        /// <summary>
        /// Null clears the vertices by passing a zero count; otherwise the whole array replaces
        /// them from index 0, and the points past its end are removed.
        /// </summary>
        public Point3[] VertexArray { get { Int32 pcount, flength; Module1.HC_Show_Shell_Size(_key, out pcount, out flength); return GetVertexArray(0, pcount); } set { if (value == null) SetVertexArray(null, 0, 0); else { SetVertexArray(null, value.Length, 0); SetVertexArray(value, 0, value.Length); } } }

        #endregion Properties

        #region Indexed access

        /// <summary>
        /// The indexed setter takes offset and count before the array but forwards them in the
        /// range method's own order of array, offset, count. get_VertexArray returns count points
        /// starting at offset.
        /// </summary>
        public Point3[] get_VertexArray(Int32 offset, Int32 count) { return GetVertexArray(offset, count); }
        public void set_VertexArray(Int32 offset, Int32 count, Point3[] points) { SetVertexArray(points, offset, count); }

        #endregion Indexed access
        #endregion Vertex

        #region Faces

        #region Properties

        /// <summary>
        /// Write-only. Null clears the face list with a zero count; otherwise the whole list is
        /// written from entry 0, without the resize step that the VertexArray setter performs
        /// first.
        /// </summary>
        public Int32[] FaceArray { set { if (value == null) SetFaceArray(null, 0, 0); else SetFaceArray(value, 0, value.Length); } }

        #endregion Properties

        #region Indexed access

        /// <summary>
        /// Offsets and counts here are in Int32 entries of the face list, headers and indices
        /// alike, not in faces.
        /// </summary>
        public Int32[] get_FaceArray(Int32 offset, Int32 count) { return GetFaceArray(offset, count); }
        public void set_FaceArray(Int32 offset, Int32 count, Int32[] flist) { SetFaceArray(flist, offset, count); }

        #endregion Indexed access
        #endregion Faces

        #region Vertex color

        #region Indexed access

        /// <summary>
        /// Reads a range of one point at the index and returns its only element.
        /// </summary>
        public Point3 get_Vertex(Int32 index) { return this.GetVertexArray(index, 1)[0]; }
        /// <summary>
        /// Wraps the point in a one-element array and writes it as a range of length one at the
        /// index.
        /// </summary>
        public void set_Vertex(Int32 index, Point3 point) { SetVertexArray(new[] { point }, index, 1); }
        /// <summary>
        /// The shell and its vertex are opened around the colour call, so the colour applies to
        /// that one vertex; null removes its colour.
        /// </summary>
        public void set_VertexColorString(Int32 index, String color) { Module1.HC_Open_Geometry(_key); Module1.HC_Open_Vertex(index); SetColorString(color); Module1.HC_Close_Vertex(); Module1.HC_Close_Geometry(); }

        #endregion Indexed access
        #endregion Vertex color

        #region Texture coordinates

        #region Properties

        /// <summary>
        /// Null and empty arrays are treated alike: both fall through to a zero-count call that
        /// clears the coordinates. A non-empty array is written from index 0 and returns early.
        /// </summary>
        public TCoord[] TexCoordArray { set { if (value != null) { Int32 n = value.Length; if (n != 0) { SetTexCoordArray(value, 0, n); return; } } SetTexCoordArray(null, 0, 0); } }

        #endregion Properties

        #region Indexed access

        public TCoord[] get_TexCoordArray(Int32 offset, Int32 count) { return GetTexCoordArray(offset, count); }
        public void set_TexCoordArray(Int32 offset, Int32 count, TCoord[] tcoords) { SetTexCoordArray(tcoords, offset, count); }

        #endregion Indexed access
        #endregion Texture coordinates

        #region Vertex normal

        #region Properties

        /// <summary>
        /// Write-only; null clears the vertex normals with a zero count, otherwise the whole array
        /// is written from index 0.
        /// </summary>
        public Vector3[] NormalArray { set { if (value == null) SetNormalArray(null, 0, 0); else SetNormalArray(value, 0, value.Length); } }

        #endregion Properties

        #region Indexed access

        public Vector3[] get_NormalArray(Int32 offset, Int32 count) { return GetNormalArray(offset, count); }
        public void set_NormalArray(Int32 offset, Int32 count, Vector3[] normals) { SetNormalArray(normals, offset, count); }
        /// <summary>
        /// Opens the shell, then the vertex. A vector whose IsValid check fails removes that
        /// vertex's normal instead of setting it. The closes run in the reverse order of the opens.
        /// </summary>
        public void set_Normal(Int32 index, Vector3 normal) { Module1.HC_Open_Geometry(_key); Module1.HC_Open_Vertex(index); if (normal.IsValid()) Module1.HC_Set_Normal(normal.x, normal.y, normal.z); else Module1.HC_UnSet_Normal(); Module1.HC_Close_Vertex(); Module1.HC_Close_Geometry(); }

        public Vector3[] get_NetNormalArray(Int32 offset, Int32 count) { return GetNetNormalArray(offset, count); }
        /// <summary>
        /// Reads a range of one at the index and returns its only element, as get_NetFaceNormal
        /// does for faces.
        /// </summary>
        public Vector3 get_NetNormal(Int32 index) { return GetNetNormalArray(index, 1)[0]; }

        #endregion Indexed access
        #endregion Vertex normal

        #region Face normal

        #region Properties

        /// <summary>
        /// The getter spans every face using GetFaceCount; the setter writes the whole array from
        /// face 0.
        /// </summary>
        public Vector3[] FaceNormalArray { get { return GetFaceNormalArray(0, GetFaceCount()); } set { SetFaceNormalArray(value, 0, value.Length); } }

        #endregion Properties

        #region Indexed access

        public Vector3[] get_FaceNormalArray(Int32 offset, Int32 count) { return GetFaceNormalArray(offset, count); }
        public void set_FaceNormalArray(Int32 offset, Int32 count, Vector3[] normals) { SetFaceNormalArray(normals, offset, count); }
        /// <summary>
        /// Uses the same open, set or unset, close sequence as set_Normal, but on a face of the
        /// shell rather than a vertex.
        /// </summary>
        public void set_FaceNormal(Int32 index, Vector3 normal) { Module1.HC_Open_Geometry(_key); Module1.HC_Open_Face(index); if (normal.IsValid()) Module1.HC_Set_Normal(normal.x, normal.y, normal.z); else Module1.HC_UnSet_Normal(); Module1.HC_Close_Face(); Module1.HC_Close_Geometry(); }

        /// <summary>
        /// Read-only, spanning faces 0 to GetFaceCount.
        /// </summary>
        public Vector3[] NetFaceNormalArray { get { return GetNetFaceNormalArray(0, GetFaceCount()); } }
        public Vector3[] get_NetFaceNormalArray(Int32 offset, Int32 count) { return GetNetFaceNormalArray(offset, count); }
        public Vector3 get_NetFaceNormal(Int32 index) { return GetNetFaceNormalArray(index, 1)[0]; }

        #endregion Indexed access
        #endregion Face normal

        #region Face color

        #region Indexed access

        /// <summary>
        /// Colours one face: the face is opened inside the shell, SetColorString applies the colour
        /// (or removes it for null), and both are closed again.
        /// </summary>
        public void set_FaceColorString(Int32 faceIndex, String color) { Module1.HC_Open_Geometry(_key); Module1.HC_Open_Face(faceIndex); SetColorString(color); Module1.HC_Close_Face(); Module1.HC_Close_Geometry(); }

        #endregion Indexed access
        #endregion Face color

        #region Edge color

        #region Indexed access

        /// <summary>
        /// The shell and the edge between the two vertex indices are opened, so the colour applies
        /// to that edge only; null removes it.
        /// </summary>
        public void set_EdgeColorString(Int32 edgeFromIndex, Int32 edgeToIndex, String color) { Module1.HC_Open_Geometry(_key); Module1.HC_Open_Edge(edgeFromIndex, edgeToIndex); SetColorString(color); Module1.HC_Close_Edge(); Module1.HC_Close_Geometry(); }

        #endregion Indexed access
        #endregion Edge color

        #region Element count

        #region Properties

        public Int32 FaceCount { get { return this.GetFaceCount(); } }
        /// <summary>
        /// EdgeCount is recomputed on each read by scanning the whole face list in GetEdgeCount;
        /// nothing is cached.
        /// </summary>
        public Int32 EdgeCount { get { return this.GetEdgeCount(); } }

        #endregion Properties
        #endregion Element count

        #region Overrides

        /// <summary>
        /// Returns every vertex through VertexArray, whose getter asks the shell for its point
        /// count and reads that many points from index 0.
        /// </summary>
        public override Point3[] GetVertexBuffer() { return this.VertexArray; }

        #endregion Overrides

        #region Keyable Members

        // Deserialize.
        public override unsafe void Deserialize(BinaryReader br, Int32 ver, Int32 chunkSizeInBytes)
        {
            Debug.Assert(ver >= 1);

            // Versions below 1 read nothing. The sections follow in a fixed order: vertices,
            // faces, texture coordinates, normals, then the LOD levels. A chunkSizeInBytes of 0
            // means each section is one length-prefixed byte block. Any other value means the
            // section's data arrives in pieces of at most that many bytes, each applied at a
            // running offset.
            if (ver >= 1)
            {
                // Vertex.
                if (chunkSizeInBytes == 0)
                {
                    // Single block: a byte length, then that many bytes, converted to points and
                    // assigned through VertexArray, so the shell ends up with exactly these
                    // points.
                    Int32 n = br.ReadInt32();
                    Byte[] data = br.ReadBytes(n);
                    this.VertexArray = HConvert.ByteArrayToPoint(data);
                }
                else
                {
                    Int32 i = 0;
                    // The prefix is still a byte length; dividing by the point size turns it into
                    // a point count.
                    Int32 total = br.ReadInt32() / sizeof(Point3);
                    // A piece holds as many whole points as fit in the chunk, capped by what
                    // remains. For a chunk that fits 100 points and 250 points in all, the pieces
                    // are 100, 100 and 50, written at offsets 0, 100 and 200.
                    Int32 count = Math.Min(chunkSizeInBytes / sizeof(Point3), total);
                    if (count > 0)
                    {
                        do
                        {
                            // ReadBytesExact throws on a short read, so a truncated stream fails
                            // here rather than converting a partial piece.
                            Point3[] pArray = HConvert.ByteArrayToPoint(ReadBytesExact(br, sizeof(Point3) * count));
                            this.SetVertexArray(pArray, i, count);
                            i += count;
                            count = Math.Min(chunkSizeInBytes / sizeof(Point3), total - i);
                        }
                        while (count > 0);
                    }
                }

                // Face.
                if (chunkSizeInBytes == 0)
                {
                    Int32 n = br.ReadInt32();
                    Byte[] data = br.ReadBytes(n);
                    this.FaceArray = HConvert.ByteArrayToInt32(data);
                }
                else
                {
                    Int32 i = 0;
                    // Shifting right by 2 divides the byte length by the 4 bytes of an Int32,
                    // giving the number of face-list entries; chunkEntries is the chunk size in
                    // the same units.
                    Int32 total = br.ReadInt32() >> 2;
                    Int32 chunkEntries = chunkSizeInBytes >> 2;
                    // Each piece must end on a face boundary, so it is measured by scanning
                    // headers before any of it is read; limit is the most entries this piece may
                    // take. With a 10-entry chunk and the 13-entry list 3,a,b,c,4,a,b,c,d,3,a,b,c,
                    // the first scan takes faces of 4 and 5 entries, stops because the next face
                    // would make 13, and reads 9. The second piece has a limit of 4 and takes the
                    // last face.
                    Int32 limit = Math.Min(chunkEntries, total);
                    if (limit > 0)
                    {
                        do
                        {
                            // The start is kept because the scan moves through the stream, reading
                            // headers and skipping indices, and the piece is then re-read from
                            // this point.
                            Int64 start = br.BaseStream.Position;
                            Int32 entries = 0;
                            Int32 vertexCount = br.ReadInt32();
                            // Negative vertex counts are rejected as invalid data in this path.
                            if (vertexCount < 0) throw new InvalidDataException();
                            // A first face of limit or more entries skips the scan and leaves
                            // entries at 0.
                            if (vertexCount < limit)
                            {
                                do
                                {
                                    // Skips the face's indices without reading them and counts the
                                    // face as its header plus its vertexCount indices.
                                    br.BaseStream.Position += (vertexCount * sizeof(Int32));
                                    entries += (vertexCount + 1);
                                    // Stopping once the piece is full also keeps the scan from
                                    // reading a header past the face data, since limit never
                                    // exceeds the entries left.
                                    if (entries >= limit) break;
                                    // The next header is read ahead. The loop continues only if
                                    // that face, at vertexCount + 1 entries, still fits; otherwise
                                    // its header is read again by the next piece.
                                    vertexCount = br.ReadInt32();
                                    if (vertexCount < 0) throw new InvalidDataException();
                                }
                                while ((vertexCount + entries) < limit);
                            }

                            // A first face larger than the chunk leaves entries at 0; it is rejected,
                            // since reading 0 entries would never advance.
                            if (entries == 0) throw new InvalidDataException();

                            // Return to the piece start and read exactly the entries measured
                            // by the scan.
                            br.BaseStream.Position = start;
                            Int32[] piArray = HConvert.ByteArrayToInt32(ReadBytesExact(br, entries * sizeof(Int32)));
                            this.SetFaceArray(piArray, i, entries);
                            i += entries;
                            // The next limit is the chunk size capped by the entries still unread;
                            // at 0 the loop ends.
                            limit = Math.Min(chunkEntries, total - i);
                        }
                        while (limit > 0);
                    }
                }

                // Texture coordinates.
                if (chunkSizeInBytes == 0)
                {
                    Int32 n = br.ReadInt32();
                    Byte[] data = br.ReadBytes(n);
                    // Through TexCoordArray, an empty block clears the coordinates just as a null
                    // array would.
                    this.TexCoordArray = HConvert.ByteArrayToTCoord(data);
                }
                else
                {
                    Int32 i = 0;
                    // Texture coordinates, and then normals, are chunked exactly as the vertices
                    // are, by whole elements per piece.
                    Int32 total = br.ReadInt32() / sizeof(TCoord);
                    Int32 count = Math.Min(chunkSizeInBytes / sizeof(TCoord), total);
                    if (count > 0)
                    {
                        do
                        {
                            TCoord[] tCoordArray = HConvert.ByteArrayToTCoord(ReadBytesExact(br, sizeof(TCoord) * count));
                            this.SetTexCoordArray(tCoordArray, i, count);
                            i += count;
                            count = Math.Min(chunkSizeInBytes / sizeof(TCoord), total - i);
                        }
                        while (count > 0);
                    }
                }

                // Normal.
                if (chunkSizeInBytes == 0)
                {
                    Int32 n = br.ReadInt32();
                    Byte[] data = br.ReadBytes(n);
                    this.NormalArray = HConvert.ByteArrayToVector(data);
                }
                else
                {
                    Int32 i = 0;
                    Int32 total = br.ReadInt32() / sizeof(Vector3);
                    Int32 count = Math.Min(chunkSizeInBytes / sizeof(Vector3), total);
                    if (count > 0)
                    {
                        do
                        {
                            Vector3[] vArray = HConvert.ByteArrayToVector(ReadBytesExact(br, sizeof(Vector3) * count));
                            this.SetNormalArray(vArray, i, count);
                            i += count;
                            count = Math.Min(chunkSizeInBytes / sizeof(Vector3), total - i);
                        }
                        while (count > 0);
                    }
                }

                // LOD
                Int32 nLod = br.ReadInt32();
                // LOD levels are numbered from 1; each level holds a count of entries, each a type
                // string followed by its own serialized geometry.
                for (Int32 i = 1; i <= nLod; i++)
                {
                    // Each entry's type string selects what InsertLOD adds at level i. That object
                    // then reads its own data from the same reader, with the same version and
                    // chunk size, before the next type string is read.
                    Int32 count = br.ReadInt32();
                    for (Int32 j = 0; j < count; j++)
                    {
                        String type = br.ReadString();
                        this.InsertLOD(i, type).Deserialize(br, ver, chunkSizeInBytes);
                    }
                }
            }
        }

        #endregion Keyable Members

        #region Public methods

        public void ShowNormals(float length)
        {
            // Non-positive lengths do nothing. The shell's parent is opened for the utility call
            // and closed after it.
            if (length > 0)
            {
                this.Parent.Open();
                HUtility.ShowVertexNormalSegmentsForShell(_key, length);
                this.Parent.Close();
            }
        }

        #endregion Public methods

        #region Private methods

        // Get the number of distinct edges of the shell: each pair of neighbouring vertices of a
        // face (or hole) counts once, whichever way round and however many faces share it.
        private Int32 GetEdgeCount()
        {
            // Asks for the list from entry 0 with Int32.MaxValue as the count, to cover all of it.
            Int32[] flist = this.GetFaceArray(0, Int32.MaxValue);
            var edges = new System.Collections.Generic.HashSet<Int64>();
            // Each step jumps over a header and its indices; Math.Abs lets a negative count
            // advance by its size too.
            for (Int32 i = 0; i < flist.Length; i += Math.Abs(flist[i]) + 1)
            {
                Int32 n = Math.Abs(flist[i]);
                for (Int32 j = 0; j < n; j++)
                {
                    Int64 a = flist[i + 1 + j];
                    // The modulo wraps the last vertex back to the first, so the face 3,0,1,2
                    // yields edges 0-1, 1-2 and 2-0.
                    Int64 b = flist[i + 1 + (j + 1) % n];
                    // Repeated indices make no edge. The smaller index goes in the high 32 bits
                    // and the larger in the low bits, so 2-5 and 5-2 share one key. The list
                    // 3,0,1,2,3,2,1,3 gives 5 distinct edges, because 1-2 is shared.
                    if (a != b)
                        edges.Add(Math.Min(a, b) << 32 | Math.Max(a, b));
                }
            }
            return edges.Count;
        }

        // Read exactly the given number of bytes from the reader.
        private static Byte[] ReadBytesExact(BinaryReader br, Int32 count)
        {
            Byte[] data = br.ReadBytes(count);
            // BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead of
            // throwing, so the length is checked here.
            if (data.Length != count) throw new EndOfStreamException();
            return data;
        }

        // Get the face count of the given face list.
        private static Int32 CountFaces(Int32[] flist) { return CountFaces(flist, flist.Length); }

        // Sets or unsets the edge normals.
        private void SetEdgeNormalArray(Vector3[] normals, Int32 offset, Int32 count)
        {
            for (Int32 e = 0; e < count; e++)
            {
                // Each edge is opened with both ends at e + offset. Unlike set_FaceNormal, this
                // method does not open the shell itself. A null array unsets the normal on every
                // edge in the range.
                Module1.HC_Open_Edge(e + offset, e + offset);
                if (normals != null)
                    Module1.HC_Set_Normal(normals[e].x, normals[e].y, normals[e].z);
                else
                    Module1.HC_UnSet_Normal();
                Module1.HC_Close_Edge();
            }
        }

        // Set color string.
        private unsafe void SetColorString(string color)
        {
            if (color == null)
                Module1.HC_UnSet_Color();
            else
            {
                // The string is marshalled through StringPtr for the native call and disposed in
                // finally, even if the call throws.
                StringPtr colorStr = new StringPtr(color);
                try
                {
                    Module1.HC_Set_Color(colorStr.ToCharPointer());
                }
                finally
                {
                    colorStr.Dispose();
                }
            }
        }

        #endregion Private methods
    }

    #endregion Shell
}

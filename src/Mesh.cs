/*
 * Restores a native mesh's vertices and texture coordinates from a stream, each as a
 * length-prefixed byte block applied from index 0.
 */
using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;


namespace QUADATO.Harness.Hoops
{
    //--------------------------
    //   QUADATO.Harness.Hoops.Mesh
    //--------------------------
    #region Mesh

    public partial class Mesh : VertexGeometry
    {
        #region Constructors

        public Mesh(Int64 key) : base(key) { Debug.Assert(IsMesh()); if (!IsMesh()) _key = -1; }

        #endregion Constructors

        #region Keyable Members

        // Deserialize.
        public override unsafe void Deserialize(BinaryReader br, Int32 ver, Int32 chunkSizeInBytes)
        {
            Debug.Assert(ver >= 1);

            // Versions below 1 leave the mesh untouched.
            if (ver >= 1)
            {
                Int32 vertexBytes, texCoordBytes;

                // The element count is the byte length divided by the element size, and unsafe is
                // needed for sizeof on these structs. The vertex block must come before the
                // texture-coordinate block, and chunkSizeInBytes is ignored here.
                vertexBytes = br.ReadInt32();
                Byte[] vertexData = br.ReadBytes(vertexBytes);
                this.SetVertexArray(
                    HConvert.ByteArrayToPoint(vertexData),
                    0,
                    vertexData.Length / sizeof(Point3)
                );

                texCoordBytes = br.ReadInt32();
                Byte[] texCoordData = br.ReadBytes(texCoordBytes);
                this.SetTexCoordArray(
                    HConvert.ByteArrayToTCoord(texCoordData),
                    0,
                    texCoordData.Length / sizeof(TCoord)
                );
            }
        }

        #endregion Keyable Members
    }

    #endregion Mesh
}

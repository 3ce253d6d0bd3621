/*
 * Wraps a native local light and exposes its position, saving and restoring that position as one
 * length-prefixed block of point bytes.
 */
using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //-----------------------------
    //   QUADATO.Harness.Hoops.LocalLight
    //-----------------------------
    #region LocalLight

    public partial class LocalLight : Geometry
    {
        #region Constructors

        public LocalLight(Int64 key) : base(key) { Debug.Assert(IsLocalLight()); if (!IsLocalLight()) _key = -1; }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Reading asks the native light for its position; writing moves the light to the new
        /// point.
        /// </summary>
        public Point3 Position { get { float x, y, z; Module1.HC_Show_Local_Light(_key, out x, out y, out z); return new Point3(x, y, z); } set { Module1.HC_Move_Light_Position(_key, value.x, value.y, value.z); } }

        #endregion Properties

        #region Keyable Members

        // Serialize.
        public override void Serialize(BinaryWriter bw,
                                       Int32 chunkSizeInBytes)
        {
            // The position is wrapped in a one-element array for the point-to-byte converter;
            // chunkSizeInBytes is not used.
            Point3[] p = { this.Position };
            Byte[] data = HConvert.PointToByteArray(p);
            bw.Write(data.Length);
            bw.Write(data);
        }

        // Deserialize.
        public override void Deserialize(BinaryReader br,
                                         Int32 ver,
                                         Int32 chunkSizeInBytes)
        {
            Debug.Assert(ver >= 1);

            // Versions below 1 read nothing; otherwise the first point of the block becomes the
            // position.
            if (ver >= 1)
            {
                Int32 n = br.ReadInt32();
                Byte[] data = br.ReadBytes(n);
                this.Position = HConvert.ByteArrayToPoint(data)[0];
            }
        }

        #endregion Keyable Members
    }

    #endregion LocalLight
}

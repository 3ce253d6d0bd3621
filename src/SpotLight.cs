/*
 * Wraps a native spot light and exposes its position and target. It serializes both as
 * length-prefixed point blocks, followed by the options string.
 */
using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //------------------------------
    //   QUADATO.Harness.Hoops.SpotLight
    //------------------------------
    #region SpotLight

    public partial class SpotLight : Geometry
    {
        #region Constructors

        public SpotLight(Int64 key) : base(key) { Debug.Assert(IsSpotLight()); if (!IsSpotLight()) _key = -1; }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Each getter makes its own show call, which returns position, target and options
        /// together, and keeps only its own part. The setters move the position or the target
        /// alone.
        /// </summary>
        public Point3 Position { get { Single[] p, t; String o; Module1.HC_Show_Spot_Light(_key, out p, out t, out o); return new Point3(p[0], p[1], p[2]); } set { Module1.HC_Move_Light_Position(_key, value.x, value.y, value.z); } }
        public Point3 Target { get { Single[] p, t; String o; Module1.HC_Show_Spot_Light(_key, out p, out t, out o); return new Point3(t[0], t[1], t[2]); } set { Module1.HC_Move_Light_Target(_key, value.x, value.y, value.z); } }

        #endregion Properties

        #region Keyable Members

        // Serialize.
        public override void Serialize(BinaryWriter bw,
                                       Int32 chunkSizeInBytes)
        {
            // chunkSizeInBytes is not used; the position is wrapped in a one-element array for the
            // point-to-byte converter.
            Point3[] p = { this.Position };
            Byte[] data = HConvert.PointToByteArray(p);
            bw.Write(data.Length);
            bw.Write(data);
            // The one-element array and the data variable are reused for the target block.
            p[0] = this.Target;
            data = HConvert.PointToByteArray(p);
            bw.Write(data.Length);
            bw.Write(data);
            bw.Write(this.Options);
        }

        // Deserialize.
        public override void Deserialize(BinaryReader br,
                                         Int32 ver,
                                         Int32 chunkSizeInBytes)
        {
            Debug.Assert(ver >= 1);

            if (ver >= 1)
            {
                Int32 n;
                n = br.ReadInt32();
                Byte[] data = br.ReadBytes(n);
                this.Position = HConvert.ByteArrayToPoint(data)[0];
                n = br.ReadInt32();
                data = br.ReadBytes(n);
                this.Target = HConvert.ByteArrayToPoint(data)[0];
                // The options string is read and discarded: it must be consumed to keep the reader
                // aligned, but it is not applied to the light.
                br.ReadString();
            }
        }

        #endregion Keyable Members
    }

    #endregion SpotLight
}

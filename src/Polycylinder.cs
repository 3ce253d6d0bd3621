/*
 * Wraps a native polycylinder as point geometry and adds its radii and capping string to the
 * serialized form, after the base point data.
 */
using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //-----------------------------------
    //   QUADATO.Harness.Hoops.Polycylinder
    //-----------------------------------
    #region Polycylinder

    public partial class Polycylinder : PointGeometry
    {
        #region Constructors

        public Polycylinder(Int64 key) : base(key) { Debug.Assert(IsPolycylinder()); if (!IsPolycylinder()) _key = -1; }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The getter discards the points and radii from the show call and turns a null capping
        /// into an empty string. The setter marshals the string through StringPtr, passes 0 for the
        /// edit call's other four arguments, and disposes the string in finally.
        /// </summary>
        public unsafe String Capping { get { Single[] points, radii; String capping; Module1.HC_Show_PolyCylinder(_key, out points, out radii, out capping); return capping ?? String.Empty; } set { StringPtr s = new StringPtr(value); try { Module1.HC_Edit_PolyCylinder(_key, 0, 0, 0, 0, s.ToCharPointer()); } finally { s.Dispose(); } } }

        #endregion Properties

        #region Keyable Members

        // Serialize.
        public override void Serialize(BinaryWriter bw, Int32 chunkSizeInBytes)
        {
            // The base data is written first and read back first. The radii follow as a
            // length-prefixed float block, then the capping string, which the getter never returns
            // as null.
            base.Serialize(bw, chunkSizeInBytes);
            Byte[] data = HConvert.FloatToByteArray(this.RadiusArray);
            bw.Write(data.Length);
            bw.Write(data);
            bw.Write(this.Capping);
        }

        // Deserialize.
        public override void Deserialize(BinaryReader br,
                                         Int32 ver,
                                         Int32 chunkSizeInBytes)
        {
            Debug.Assert(ver >= 1);

            if (ver >= 1)
            {
                // Reads in the same order that Serialize writes.
                base.Deserialize(br, ver, chunkSizeInBytes);
                Int32 n = br.ReadInt32();
                Byte[] data = br.ReadBytes(n);
                this.RadiusArray = HConvert.ByteArrayToFloat(data);
                this.Capping = br.ReadString();
            }
        }

        #endregion Keyable Members
    }

    #endregion Polycylinder
}

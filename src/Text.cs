/*
 * Wraps a native text item and exposes its position, saving it together with the text string held
 * by TextField.
 */
using System;
using System.IO;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //-------------------------
    //   QUADATO.Harness.Hoops.Text
    //-------------------------
    #region Text

    public partial class Text : Geometry
    {
        #region Constructors

        public Text(Int64 key) : base(key) { Debug.Assert(IsText()); if (!IsText()) _key = -1; }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The show call also returns the string, which this getter drops; setting moves the text
        /// without changing the string.
        /// </summary>
        public Point3 Position { get { Single x, y, z; String t; Module1.HC_Show_Text(_key, out x, out y, out z, out t); return new Point3(x, y, z); } set { Module1.HC_Move_Text(_key, value.x, value.y, value.z); } }

        #endregion Properties

        #region Keyable Members

        // Serialize.
        public override void Serialize(BinaryWriter bw,
                                       Int32 chunkSizeInBytes)
        {
            // Written as a length-prefixed point block, then the text string; chunkSizeInBytes is
            // not used.
            Point3[] p = { this.Position };
            Byte[] data = HConvert.PointToByteArray(p);
            bw.Write(data.Length);
            bw.Write(data);
            bw.Write(this.TextField);
        }

        // Deserialize.
        public override void Deserialize(BinaryReader br,
                                         Int32 ver,
                                         Int32 chunkSizeInBytes)
        {
            Debug.Assert(ver >= 1);

            // Versions below 1 read nothing; otherwise the position and text are restored in the
            // order they were written.
            if (ver >= 1)
            {
                Int32 n = br.ReadInt32();
                Byte[] data = br.ReadBytes(n);
                this.Position = HConvert.ByteArrayToPoint(data)[0];
                this.TextField = br.ReadString();
            }
        }

        #endregion Keyable Members
    }

    #endregion Text
}

/*
 * Base for geometry made of points. PointArray, PointCount, the vertex buffer and markup
 * serialization all go through the virtual GetPointArray and SetPointArray, so a subclass
 * overrides those two methods to change how points are read and written.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class PointGeometry : Geometry
	{
		#region constructors

		public PointGeometry(long key)
			: base(key)
		{
			Debug.Assert(IsPointGeometry());
			if (!IsPointGeometry())
				_key = -1;
		}

		#endregion constructors

		#region properties and methods

		public Point3[] PointArray { get { return GetPointArray(); } set { SetPointArray(value); } }

		public int PointCount { get { return GetPointCount(); } }

		/// <summary>
		/// The base counts the points of GetPointArray(); subclasses with a fixed count override it.
		/// </summary>
		protected virtual int GetPointCount()
		{
			// The whole array is fetched only to count it; FlatGeometry overrides this with a
			// constant.
			return GetPointArray().Length;
		}

		public override Point3[] GetVertexBuffer()
		{
			return GetPointArray();
		}

		#endregion properties and methods

		#region markup file serialization

		public override void Serialize(System.IO.BinaryWriter bw, int chunkSizeInBytes)
		{
			// The layout is an Int32 byte length followed by the encoded points, and Deserialize
			// reads back the same layout.
			var a = HConvert.ConvertToByteArray(GetPointArray());
			bw.Write(a.Length);
			bw.Write(a);
		}

		public override void Deserialize(System.IO.BinaryReader br, int ver, int chunkSizeInBytes)
		{
			Debug.Assert(ver >= 1);
			if (ver >= 1)
			{
				var countBytes = br.ReadInt32();
				// The decoded array goes straight to SetPointArray, so each subclass decides how
				// many points it uses.
				var points = HConvert.ConvertToPoint3Array(br.ReadBytes(countBytes));
				SetPointArray(points);
			}
		}

		#endregion markup file serialization
	}
}

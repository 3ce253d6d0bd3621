/*
 * Wraps a cylinder key and rebuilds one from markup. The reader takes, in order, a length-prefixed
 * first center, a length-prefixed second center, a float radius and a cap string.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public partial class Cylinder : Geometry
	{
		#region constructors

		public Cylinder(long key) : base(key)
		{
			Debug.Assert(IsCylinder());
			if (!IsCylinder())
				_key = -1;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Write-only: HC_Edit_Cylinder receives null for every argument except the radius, and the
		/// property has no getter.
		/// </summary>
		public float Radius { set { HPInvoke.HC_Edit_Cylinder(_key, null, null, value, null); } }

		#endregion properties

		#region markup file serialization

		public override void Deserialize(System.IO.BinaryReader br, int ver, int chunkSizeInBytes)
		{
			// Versions below 1 trip the assert and otherwise read nothing, so the stream position
			// stays where it was.
			Debug.Assert(ver >= 1);
			if (ver >= 1)
			{
				var countBytes = br.ReadInt32();
				byte[] centerData1 = br.ReadBytes(countBytes);
				// Each center block may decode to several points, but only the first one is kept.
				Center1 = HConvert.ConvertToPoint3Array(centerData1)[0];
				countBytes = br.ReadInt32();
				byte[] centerData2 = br.ReadBytes(countBytes);
				Center2 = HConvert.ConvertToPoint3Array(centerData2)[0];
				var radius = br.ReadSingle();
				HPInvoke.HC_Edit_Cylinder(_key, null, null, radius, null);
				Cap = br.ReadString();
			}
		}

		#endregion markup file serialization
	}
}

/*
 * Wraps a distant light key and exposes its direction through HC_Show_Distant_Light and
 * HC_Move_Distant_Light. In markup the direction is stored as a length-prefixed byte block holding
 * one Vector3.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class DistantLight : Geometry//light
	{
		#region constructors

		public DistantLight(long key) : base(key)
		{
			Debug.Assert(IsDistantLight());
			if (!IsDistantLight())
				_key = -1;
		}

		#endregion constructors

		#region properties

		public Vector3 Direction { get { float di, dj, dk; HPInvoke.HC_Show_Distant_Light(_key, out di, out dj, out dk); return new Vector3(di, dj, dk); } set { HPInvoke.HC_Move_Distant_Light(_key, value.x, value.y, value.z); } }

		#endregion properties

		#region markup file serialization

		public override void Serialize(System.IO.BinaryWriter bw, int chunkSizeInBytes)
		{
			// Direction is read live from the light, so the bytes reflect its current state rather
			// than a cached value.
			var a = HConvert.ConvertToByteArray(new[] {Direction});
			bw.Write(a.Length);
			bw.Write(a);
		}

		public override void Deserialize(System.IO.BinaryReader br, int ver, int chunkSizeInBytes)
		{
			Debug.Assert(ver >= 1);
			if (ver >= 1)
			{
				// This mirrors Serialize: an Int32 byte count, then the bytes, and the first
				// decoded vector becomes the new direction.
				var countBytes = br.ReadInt32();
				var dirBuffer = br.ReadBytes(countBytes);
				Direction = HConvert.ConvertToVector3Array(dirBuffer)[0];
			}
		}

		#endregion markup file serialization
	}
}

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public partial class Cylinder
	{
		#region properties

		/// <summary>
		/// The center of the first end.
		/// </summary>
		public Point3 Center1
		{
			get { return Show().First; }
			set { HPInvoke.HC_Edit_Cylinder(_key, Geometry.ToArray(value), null, Show().Radius, null); }
		}

		/// <summary>
		/// The center of the second end.
		/// </summary>
		public Point3 Center2
		{
			get { return Show().Second; }
			set { HPInvoke.HC_Edit_Cylinder(_key, null, Geometry.ToArray(value), Show().Radius, null); }
		}

		/// <summary>
		/// Which ends are capped: "none", "first", "second" or "both".
		/// </summary>
		public string Cap
		{
			get { return Show().Cap; }
			set { HPInvoke.HC_Edit_Cylinder(_key, null, null, Show().Radius, value); }
		}

		#endregion properties

		#region markup file serialization

		/// <summary>
		/// Writes center1, center2, radius and cap in the order Deserialize reads them.
		/// </summary>
		public override void Serialize(System.IO.BinaryWriter bw, int chunkSizeInBytes)
		{
			var data = Show();
			var a = HConvert.ConvertToByteArray(new[] { data.First });
			bw.Write(a.Length);
			bw.Write(a);
			a = HConvert.ConvertToByteArray(new[] { data.Second });
			bw.Write(a.Length);
			bw.Write(a);
			bw.Write(data.Radius);
			bw.Write(data.Cap ?? string.Empty);
		}

		#endregion markup file serialization

		#region private methods

		private (Point3 First, Point3 Second, float Radius, string Cap) Show()
		{
			float[] first, second;
			float radius;
			string cap;
			HPInvoke.HC_Show_Cylinder(_key, out first, out second, out radius, out cap);
			return (new Point3(first[0], first[1], first[2]), new Point3(second[0], second[1], second[2]), radius, cap);
		}

		#endregion private methods
	}
}

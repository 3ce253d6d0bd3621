using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// Geometry defined by three points on the circle's plane.
	/// </summary>
	public class FlatGeometry : PointGeometry
	{
		#region constructors

		public FlatGeometry(long key) : base(key)
		{
			Debug.Assert(IsFlatGeometry());
			if (!IsFlatGeometry())
				_key = -1;
		}

		#endregion constructors

		#region properties

		public Point3 Center { set { HPInvoke.HC_Set_Circular_Center_By_Key(_key, value.x, value.y, value.z); } }

		public Vector3 Normal
		{
			get
			{
				var pts = GetPointArray();
				// Normal is (p1-p0) x (p2-p0), normalized; collinear points give a zero vector.
				var yaxis = new Vector3(pts[0], pts[2]);
				Vector3 normal = new Vector3(pts[0], pts[1]).CrossProduct(yaxis);
				return normal.ToNormalized();
			}
		}

		#endregion properties

		#region protected methods

		/// <summary>
		/// Subclasses must override; the base returns null, which Normal would dereference.
		/// </summary>
		protected override Point3[] GetPointArray()
		{
			Debug.Assert(false);
			return null;
		}

		protected override void SetPointArray(Point3[] points)
		{
			Debug.Assert(false);
		}

		/// <summary>
		/// Always three points, matching _pointCount.
		/// </summary>
		protected override int GetPointCount()
		{
			return 3;
		}

		#endregion protected methods

		#region private variables

		protected static int _pointCount = 3;

		#endregion private variables
	}
}

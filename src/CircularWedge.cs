/*
 * Wraps an existing circular wedge key; a key that fails the wedge check is replaced by -1.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class CircularWedge : FlatGeometry
	{
		#region constructors

		public CircularWedge(long key)
			: base(key)
		{
			Debug.Assert(IsCircularWedge());
			if (!IsCircularWedge())
				_key = -1;
		}

		#endregion constructors
	}
}

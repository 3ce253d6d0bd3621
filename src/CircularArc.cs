/*
 * Wraps an existing circular arc key; a key that fails the arc check is replaced by -1.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class CircularArc : FlatGeometry
	{
		#region constructors

		public CircularArc(long key) : base(key)
		{
			Debug.Assert(IsCircularArc());
			if (!IsCircularArc())
				_key = -1;
		}

		#endregion constructors
	}
}

/*
 * Wraps an existing circular chord key; a key that fails the chord check is replaced by -1.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class CircularChord : FlatGeometry
	{
		#region constructors

		public CircularChord(long key)
			: base(key)
		{
			Debug.Assert(IsCircularChord());
			if (!IsCircularChord())
				_key = -1;
		}

		#endregion constructors
	}
}

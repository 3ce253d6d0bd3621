/*
 * Wraps a circle by key, where a non-circle key becomes -1, or inserts a new circle with
 * HC_QInsert_Circle_By_Radius called with all-zero arguments.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class Circle : FlatGeometry
	{
		#region constructors

		public Circle(long key) : base(key)
		{
			// In release builds the assert is skipped and the key is reset to -1 instead.
			Debug.Assert(IsCircle());
			if (!IsCircle())
				_key = -1;
		}

		public Circle()
			: base(HPInvoke.HC_QInsert_Circle_By_Radius(0, 0, 0, 0))
		{
		}

		#endregion constructors
	}
}

/*
 * Wraps an existing cutting plane key; a key that fails the cutting plane check becomes -1.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class CuttingPlane : Geometry
	{
		#region constructors

		public CuttingPlane(long key) : base(key)
		{
			Debug.Assert(IsCuttingPlane());
			if (!IsCuttingPlane())
				_key = -1;
		}

		#endregion constructors
	}
}

/*
 * Wraps an existing cutting section key; a key that fails the cutting section check becomes -1.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class CuttingSection : Geometry
	{
		#region constructors

		public CuttingSection(long key) : base(key)
		{
			Debug.Assert(IsCuttingSection());
			if (!IsCuttingSection())
				_key = -1;
		}

		#endregion constructors
	}
}

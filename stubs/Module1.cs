// Stand-in for the native 3D engine and its binding (no drawing): Module1, the facade that declares every HC_* function.
namespace QUADATO.Harness.Interop
{
	/// <summary>
	/// Every engine function, as public static members; HPInvoke and Native derive from it so that
	/// each facade name reaches the same functions.
	/// </summary>
	public partial class Module1
	{
	}
}

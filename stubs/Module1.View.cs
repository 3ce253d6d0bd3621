// Stand-in for the native 3D engine and its binding (no drawing): reading back one system option.
namespace QUADATO.Harness.Interop
{
	public partial class Module1
	{
		/// <summary>The value of one option set through HC_Define_System_Options; null when it was never set.</summary>
		public static void HC_Show_One_System_Option(CharPointer option, out string value)
		{
			string key = OptKey(Db.Str(option) ?? "");
			Opt o = SystemOptions.Find(x => x.Key == key);
			value = o == null ? null : OptValue(o);
		}
	}
}

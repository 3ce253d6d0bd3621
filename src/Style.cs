using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// A style reference to another segment; a key of any other type becomes -1.
	/// </summary>
	public class Style : Key
	{
		#region constructors

		public Style(long key) : base(key)
		{
			Debug.Assert(KeyType == "style");
			if (KeyType != "style")
				_key = -1;
		}

		#endregion constructors
	}
}

using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// An include of another segment; a key of any other type becomes -1.
	/// </summary>
	public class Include : Key
	{
		#region constructors

		public Include(long key) : base(key)
		{
			Debug.Assert(KeyType == "include");
			if (KeyType != "include")
				_key = -1;
		}

		#endregion constructors
	}
}

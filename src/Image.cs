using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// Image wrapper; a key of any other type becomes -1.
	/// </summary>
	public class Image : Geometry
	{
		#region constructors

		public Image(long key) : base(key)
		{
			Debug.Assert(IsImage());
			if (!IsImage())
				_key = -1;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// The name given at insertion (the "name=" of its format); null when it has none.
		/// </summary>
		public string Name
		{
			get
			{
				string name;
				Module1.HC_Show_Image_Name(_key, out name);
				return string.IsNullOrEmpty(name) ? null : name;
			}
		}

		#endregion properties
	}
}

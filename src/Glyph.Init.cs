using System;

using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	public partial class Glyph
	{
		private void Init(string name, sbyte[] data)
		{
			_name = name;
			// A null or empty name is replaced by a GUID so each unnamed glyph stays distinct.
			if (string.IsNullOrEmpty(name))
				_name = Guid.NewGuid().ToString("N");

			// The definition must be made while the owning segment is open.
			HPInvoke.HC_Open_Segment_By_Key(_segkey);
			try
			{
				using (var nameString = new StringPtr(_name))
					HPInvoke.HC_Define_Glyph(nameString.ToCharPointer(), data.Length, data);
			}
			finally
			{
				HPInvoke.HC_Close_Segment();
			}
		}
	}
}

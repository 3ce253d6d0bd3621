/*
 * Ties a glyph name to the segment it was created in. Delete reopens that segment by key,
 * undefines the glyph by name and closes the segment again.
 */
using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	public partial class Glyph
	{
		private string _name;
		private long _segkey;

		internal Glyph(Segment seg, string name, sbyte[] data)
		{
			// Only the segment's key is kept, not the Segment object itself.
			_segkey = seg.KeyId;
			Init(name, data);
		}

		internal Glyph(Segment seg, sbyte[] data)
		{
			_segkey = seg.KeyId;
			Init(null, data);
		}

		public string Name { get { return _name; } }

		public void Delete()
		{
			HPInvoke.HC_Open_Segment_By_Key(_segkey);
			using (var nameString = new StringPtr(_name))
				HPInvoke.HC_UnDefine_Glyph(nameString.ToCharPointer());
			HPInvoke.HC_Close_Segment();
		}
	}
}

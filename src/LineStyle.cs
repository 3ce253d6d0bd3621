/*
 * Defines a named line style inside a segment and can later undefine it there. Both steps open the
 * segment by key, call the HOOPS function and then close the segment.
 */
using System;
using System.Runtime.InteropServices;

using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	public class LineStyle
	{
		private string _name;
		private long _segkey;

		internal LineStyle(Segment seg, string name, string style)
		{
			_segkey = seg.KeyId;
			Init(name, style);
		}

		internal LineStyle(Segment seg, string style)
		{
			_segkey = seg.KeyId;
			Init(null, style);
		}

		private void Init(string name, string style)
		{
			_name = name;
			// A null or empty name is replaced by a new GUID in 32-digit "N" form, so styles
			// without a name still get distinct names.
			if (string.IsNullOrEmpty(name))
				_name = Guid.NewGuid().ToString("N");

			HPInvoke.HC_Open_Segment_By_Key(_segkey);
			// The StringPtr buffers are disposed right after the call and before the segment is
			// closed.
			using (var styleString = new StringPtr(style))
			using (var nameString = new StringPtr(_name))
				HPInvoke.HC_Define_Line_Style(nameString.ToCharPointer(), styleString.ToCharPointer());
			HPInvoke.HC_Close_Segment();
		}

		public string Name { get { return _name; } }

		public void Delete()
		{
			// Delete relies on the same segment key and name that Init used to define the style.
			HPInvoke.HC_Open_Segment_By_Key(_segkey);
			using (var nameString = new StringPtr(_name))
				HPInvoke.HC_UnDefine_Line_Style(nameString.ToCharPointer());
			HPInvoke.HC_Close_Segment();
		}
	}
}

using System;
using System.Globalization;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.Styling;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// A measurement annotation: the text at the position and a line to the target, held in a
	/// subsegment of its own inside the given segment; the key is that subsegment.
	/// </summary>
	public class Measure : Key
	{
		#region constructors

		/// <summary>
		/// An empty text with two valid points shows the distance between them.
		/// </summary>
		public Measure(Segment seg, string text, Point3 position, Point3 target, FlexFont font, FlexColor textColor, FlexColor backgroundColor, FlexColor lineColor, bool drawArrow, bool drawOnTop)
			: base(-1)
		{
			if (string.IsNullOrEmpty(text) && position.IsValid() && target.IsValid())
				text = new Vector3(position, target).Length().ToString("0.###", CultureInfo.InvariantCulture);
			_key = Label.Create(seg, "measure_", text, position, target, font, textColor, backgroundColor, lineColor, drawArrow, drawOnTop);
		}

		/// <summary>
		/// Black text and line, no background, with an arrow, drawn on top.
		/// </summary>
		public Measure(Segment seg, string text, Point3 position, Point3 target, FlexFont font)
			: this(seg, text, position, target, font, new FlexColor(0, 0, 0), null, new FlexColor(0, 0, 0), true, true)
		{
		}

		#endregion constructors
	}
}

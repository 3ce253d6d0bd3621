using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.Styling;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// A text annotation with a leader line, held in a subsegment of its own inside the given
	/// segment; the key is that subsegment.
	/// </summary>
	public class Label : Key
	{
		#region constructors

		/// <summary>
		/// The text goes at position and a line runs from position to target. Null font or colours
		/// leave the inherited ones; an invalid position gives no text, an invalid target no line.
		/// </summary>
		public Label(Segment seg, string text, Point3 position, Point3 target, FlexFont font, FlexColor textColor, FlexColor backgroundColor, FlexColor lineColor, bool drawArrow, bool drawOnTop)
			: base(-1)
		{
			_key = Create(seg, "label_", text, position, target, font, textColor, backgroundColor, lineColor, drawArrow, drawOnTop);
		}

		/// <summary>
		/// Black text and line, no background, with an arrow, drawn on top.
		/// </summary>
		public Label(Segment seg, string text, Point3 position, Point3 target, FlexFont font)
			: this(seg, text, position, target, font, new FlexColor(0, 0, 0), null, new FlexColor(0, 0, 0), true, true)
		{
		}

		#endregion constructors

		#region annotation building

		/// <summary>
		/// Creates the subsegment (prefix + a GUID) inside seg, fills it and returns its key.
		/// </summary>
		internal static long Create(Segment seg, string prefix, string text, Point3 position, Point3 target, FlexFont font, FlexColor textColor, FlexColor backgroundColor, FlexColor lineColor, bool drawArrow, bool drawOnTop)
		{
			long key;
			Module1.HC_Open_Segment_By_Key(seg.KeyId);
			try
			{
				using (var name = new StringPtr(prefix + Guid.NewGuid().ToString("N")))
					key = Module1.HC_Open_Segment(name.ToCharPointer());
				try
				{
					bool hasPosition = position.IsValid();
					bool hasLine = hasPosition && target.IsValid();
					if (hasPosition && !string.IsNullOrEmpty(text))
					{
						using (var textString = new StringPtr(text))
							Module1.HC_Insert_Text(position.x, position.y, position.z, textString.ToCharPointer());
					}
					if (hasLine)
					{
						Module1.HC_Insert_Line(position.x, position.y, position.z, target.x, target.y, target.z);
						if (drawArrow)
							InsertArrowHead(position, target);
					}
				}
				finally
				{
					Module1.HC_Close_Segment();
				}
			}
			finally
			{
				Module1.HC_Close_Segment();
			}

			using (var path = new StringPtr("@" + key.ToString("x")))
			{
				if (font != null)
				{
					using (var fontString = new StringPtr(font.ToOptionString()))
						Module1.HC_QSet_Text_Font(path.ToCharPointer(), fontString.ToCharPointer());
				}
				string colors = null;
				colors = AddColor(colors, "text", textColor);
				colors = AddColor(colors, "window", backgroundColor);
				colors = AddColor(colors, "lines", lineColor);
				if (colors != null)
				{
					using (var colorString = new StringPtr(colors))
						Module1.HC_QSet_Color(path.ToCharPointer(), colorString.ToCharPointer());
				}
				if (drawOnTop)
				{
					// A narrow depth range in front puts the annotation over the model.
					using (var options = new StringPtr("depth range=(0,0.1)"))
						Module1.HC_QSet_Rendering_Options(path.ToCharPointer(), options.ToCharPointer());
				}
			}
			return key;
		}

		/// <summary>
		/// Two short lines at the target, back along the leader and out to either side.
		/// </summary>
		private static void InsertArrowHead(Point3 position, Point3 target)
		{
			var back = new Vector3(target, position);
			float length = back.Length();
			if (length == 0)
				return;
			back = back.ToNormalized();
			// Any direction across the leader will do; Z unless the leader runs along Z.
			var across = back.CrossProduct(new Vector3(0, 0, 1));
			if (across.Length() < 1e-3f)
				across = back.CrossProduct(new Vector3(0, 1, 0));
			across = across.ToNormalized();
			float head = length * 0.1f;
			for (int side = -1; side <= 1; side += 2)
			{
				float x = target.x + (back.x + across.x * side * 0.5f) * head;
				float y = target.y + (back.y + across.y * side * 0.5f) * head;
				float z = target.z + (back.z + across.z * side * 0.5f) * head;
				Module1.HC_Insert_Line(target.x, target.y, target.z, x, y, z);
			}
		}

		private static string AddColor(string colors, string type, FlexColor color)
		{
			if (color == null)
				return colors;
			string item = type + "=" + color.ToOptionString();
			return colors == null ? item : colors + ", " + item;
		}

		#endregion annotation building
	}
}

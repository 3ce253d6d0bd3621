// Stand-in for the native 3D engine and its binding (no drawing): attributes (option strings, net values, colours, user data, textures, glyphs, line styles, window).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace QUADATO.Harness.Interop
{
	public partial class Module1
	{
		#region The attribute store

		/// <summary>Splits an option string at top-level commas (not inside parentheses or quotes).</summary>
		internal static List<string> SplitTop(string value, char sep)
		{
			List<string> parts = new List<string>();
			int depth = 0, start = 0;
			char quote = '\0';
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
				if (c == '"' || c == '\'' || c == '`') quote = c;
				else if (c == '(') depth++;
				else if (c == ')') depth--;
				else if (c == sep && depth == 0) { parts.Add(value.Substring(start, i - start)); start = i + 1; }
			}
			parts.Add(value.Substring(start));
			return parts.Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
		}

		/// <summary>An option key compared lower-case, spaces collapsed, singular ("faces" = "face").</summary>
		internal static string OptKey(string k)
		{
			string s = Regex.Replace(k.Trim().ToLowerInvariant(), @"\s+", " ");
			if (s.Length > 1 && s.EndsWith("s") && !s.EndsWith("ss")) s = s.Substring(0, s.Length - 1);
			return s;
		}

		/// <summary>The index of the first top-level '=' of an item, or -1.</summary>
		private static int TopEquals(string item)
		{
			int depth = 0;
			for (int i = 0; i < item.Length; i++)
			{
				if (item[i] == '(') depth++;
				else if (item[i] == ')') depth--;
				else if (item[i] == '=' && depth == 0) return i;
			}
			return -1;
		}

		/// <summary>Attributes that hold one whole value, not a list of options.</summary>
		private static readonly HashSet<string> WholeValued = new HashSet<string>
		{
			"line pattern", "edge pattern", "face pattern", "line weight", "edge weight", "handedness",
			"text alignment", "text spacing", "marker size", "marker symbol", "window pattern"
		};

		/// <summary>
		/// Parses "k=v, w" into items: "k=v" keyed by k, "no k" and a bare "k" keyed by k. A whole-valued
		/// attribute's value, a bare "on" or "off", and a colour of the "color" attribute (a bare item or "R=1 G=0 B=0"), are the whole-value item "".
		/// </summary>
		internal static List<Opt> ParseOptions(string value, string name = null)
		{
			List<Opt> r = new List<Opt>();
			if (name != null && WholeValued.Contains(name))
			{
				if (value.Trim().Length > 0) r.Add(new Opt { Key = "", Text = value.Trim() });
				return r;
			}
			foreach (string item in SplitTop(value, ','))
			{
				int eq = TopEquals(item);
				string key;
				if (name == "color" && (eq < 0 || ParseColor(item) != null) || OptKey(item) == "on" || OptKey(item) == "off") key = "";
				else if (eq >= 0) key = OptKey(item.Substring(0, eq));
				else if (item.StartsWith("no ", StringComparison.OrdinalIgnoreCase)) key = OptKey(item.Substring(3));
				else key = OptKey(item);
				r.Add(new Opt { Key = key, Text = item });
			}
			return r;
		}

		/// <summary>The value of an item: the whole text of a whole-value item, the text after '=', "off" for "no k", else "on".</summary>
		internal static string OptValue(Opt o)
		{
			if (o.Key.Length == 0) return o.Text;
			int eq = TopEquals(o.Text);
			if (eq >= 0) return o.Text.Substring(eq + 1).Trim();
			return o.Text.StartsWith("no ", StringComparison.OrdinalIgnoreCase) ? "off" : "on";
		}

		/// <summary>Merges a value into a stored attribute; a whole-value item replaces all before it; a null value unsets it.</summary>
		internal static void SetAttr(Seg s, string name, string value)
		{
			if (value == null) { s.Attrs.Remove(name); return; }
			List<Opt> items;
			if (!s.Attrs.TryGetValue(name, out items)) items = new List<Opt>();
			foreach (Opt o in ParseOptions(value, name))
			{
				if (o.Key.Length == 0) items.Clear();
				int i = items.FindIndex(x => x.Key == o.Key);
				if (i >= 0) items[i] = o; else items.Add(o);
			}
			if (items.Count == 0) s.Attrs.Remove(name); else s.Attrs[name] = items;
		}

		/// <summary>
		/// A Show of an attribute the segment does not set gives null in this stub, unlike the
		/// engine, which reports an error instead of returning nothing.
		/// </summary>
		internal static string ShowAttr(Seg s, string name)
		{
			List<Opt> items;
			return s.Attrs.TryGetValue(name, out items) && items.Count > 0 ? string.Join(", ", items.Select(o => o.Text)) : null;
		}

		internal static string ShowOneAttr(Seg s, string name, string option)
		{
			List<Opt> items;
			if (!s.Attrs.TryGetValue(name, out items)) return null;
			string k = OptKey(option ?? "");
			Opt o = items.FirstOrDefault(x => x.Key == k);
			if (o == null && name == "color") o = items.FirstOrDefault(x => x.Key == "geometry") ?? items.FirstOrDefault(x => x.Key == "");
			return o == null ? null : OptValue(o);
		}

		internal static void UnSetOneAttr(Seg s, string name, string option)
		{
			List<Opt> items;
			if (!s.Attrs.TryGetValue(name, out items)) return;
			string k = OptKey(option ?? "");
			items.RemoveAll(x => x.Key == k);
			if (items.Count == 0) s.Attrs.Remove(name);
		}

		/// <summary>The styles applied to a segment, last applied first.</summary>
		internal static IEnumerable<Seg> StylesOf(Seg s)
		{
			return s.Children.OfType<Geom>().Where(g => g.Type == "style").Reverse().Select(g => Db.Find(g.Target) as Seg).Where(x => x != null);
		}

		/// <summary>The attribute (or one option of it) on the segment, its styles, or the nearest owner that has it.</summary>
		internal static string NetAttr(Seg s, string name, string option)
		{
			// When neither the segment, its styles nor any owner up to the root sets the
			// attribute, this stub gives null, unlike the engine, whose root segment holds default
			// settings that net shows fall back to.
			for (Seg c = s; c != null; c = c.Owner)
			{
				string v = option == null ? ShowAttr(c, name) : ShowOneAttr(c, name, option);
				if (v != null) return v;
				foreach (Seg st in StylesOf(c))
				{
					v = option == null ? ShowAttr(st, name) : ShowOneAttr(st, name, option);
					if (v != null) return v;
				}
			}
			return null;
		}

		/// <summary>The open vertex, face or edge frame, if the top of the stack is one.</summary>
		private static Frame OpenElement
		{
			get { Frame f = Db.Top; return f != null && (f.Kind == FrameKind.Vertex || f.Kind == FrameKind.Face || f.Kind == FrameKind.Edge) ? f : null; }
		}

		private static long EdgeId(int a, int b) { return ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b); }

		#endregion

		#region Per-attribute functions on a named segment

		public static void HC_QSet_Color(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "color", Db.Str(value)); }
		public static void HC_QUnSet_Color(CharPointer segment) { Db.Existing(segment).Attrs.Remove("color"); }
		public static void HC_QShow_Color(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "color"); }
		public static void HC_QShow_Net_Color(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "color", null); }
		public static void HC_QSet_Visibility(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "visibility", Db.Str(value)); }
		public static void HC_QUnSet_Visibility(CharPointer segment) { Db.Existing(segment).Attrs.Remove("visibility"); }
		public static void HC_QShow_Visibility(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "visibility"); }
		public static void HC_QShow_Net_Visibility(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "visibility", null); }
		public static void HC_QSet_Rendering_Options(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "rendering options", Db.Str(value)); }
		public static void HC_QUnSet_Rendering_Options(CharPointer segment) { Db.Existing(segment).Attrs.Remove("rendering options"); }
		public static void HC_QShow_Rendering_Options(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "rendering options"); }
		public static void HC_QShow_Net_Rendering_Options(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "rendering options", null); }
		public static void HC_QSet_Line_Pattern(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "line pattern", Db.Str(value)); }
		public static void HC_QUnSet_Line_Pattern(CharPointer segment) { Db.Existing(segment).Attrs.Remove("line pattern"); }
		public static void HC_QShow_Line_Pattern(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "line pattern"); }
		public static void HC_QShow_Net_Line_Pattern(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "line pattern", null); }
		public static void HC_QSet_Line_Weight(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "line weight", Db.Str(value)); }
		public static void HC_QUnSet_Line_Weight(CharPointer segment) { Db.Existing(segment).Attrs.Remove("line weight"); }
		public static void HC_QShow_Line_Weight(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "line weight"); }
		public static void HC_QShow_Net_Line_Weight(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "line weight", null); }
		public static void HC_QSet_Edge_Pattern(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "edge pattern", Db.Str(value)); }
		public static void HC_QUnSet_Edge_Pattern(CharPointer segment) { Db.Existing(segment).Attrs.Remove("edge pattern"); }
		public static void HC_QShow_Edge_Pattern(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "edge pattern"); }
		public static void HC_QShow_Net_Edge_Pattern(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "edge pattern", null); }
		public static void HC_QSet_Edge_Weight(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "edge weight", Db.Str(value)); }
		public static void HC_QUnSet_Edge_Weight(CharPointer segment) { Db.Existing(segment).Attrs.Remove("edge weight"); }
		public static void HC_QShow_Edge_Weight(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "edge weight"); }
		public static void HC_QShow_Net_Edge_Weight(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "edge weight", null); }
		public static void HC_QSet_Face_Pattern(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "face pattern", Db.Str(value)); }
		public static void HC_QUnSet_Face_Pattern(CharPointer segment) { Db.Existing(segment).Attrs.Remove("face pattern"); }
		public static void HC_QShow_Face_Pattern(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "face pattern"); }
		public static void HC_QShow_Net_Face_Pattern(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "face pattern", null); }
		public static void HC_QSet_Selectability(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "selectability", Db.Str(value)); }
		public static void HC_QUnSet_Selectability(CharPointer segment) { Db.Existing(segment).Attrs.Remove("selectability"); }
		public static void HC_QShow_Selectability(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "selectability"); }
		public static void HC_QShow_Net_Selectability(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "selectability", null); }
		public static void HC_QSet_Handedness(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "handedness", Db.Str(value)); }
		public static void HC_QUnSet_Handedness(CharPointer segment) { Db.Existing(segment).Attrs.Remove("handedness"); }
		public static void HC_QShow_Handedness(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "handedness"); }
		public static void HC_QShow_Net_Handedness(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "handedness", null); }
		public static void HC_QSet_Heuristics(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "heuristics", Db.Str(value)); }
		public static void HC_QUnSet_Heuristics(CharPointer segment) { Db.Existing(segment).Attrs.Remove("heuristics"); }
		public static void HC_QShow_Heuristics(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "heuristics"); }
		public static void HC_QShow_Net_Heuristics(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "heuristics", null); }
		public static void HC_QSet_Text_Alignment(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "text alignment", Db.Str(value)); }
		public static void HC_QUnSet_Text_Alignment(CharPointer segment) { Db.Existing(segment).Attrs.Remove("text alignment"); }
		public static void HC_QShow_Text_Alignment(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "text alignment"); }
		public static void HC_QShow_Net_Text_Alignment(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "text alignment", null); }
		public static void HC_QSet_Text_Font(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "text font", Db.Str(value)); }
		public static void HC_QUnSet_Text_Font(CharPointer segment) { Db.Existing(segment).Attrs.Remove("text font"); }
		public static void HC_QShow_Text_Font(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "text font"); }
		public static void HC_QShow_Net_Text_Font(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "text font", null); }
		public static void HC_QSet_Text_Spacing(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "text spacing", Db.Str(value)); }
		public static void HC_QUnSet_Text_Spacing(CharPointer segment) { Db.Existing(segment).Attrs.Remove("text spacing"); }
		public static void HC_QShow_Text_Spacing(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "text spacing"); }
		public static void HC_QShow_Net_Text_Spacing(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "text spacing", null); }
		public static void HC_QSet_Marker_Size(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "marker size", Db.Str(value)); }
		public static void HC_QUnSet_Marker_Size(CharPointer segment) { Db.Existing(segment).Attrs.Remove("marker size"); }
		public static void HC_QShow_Marker_Size(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "marker size"); }
		public static void HC_QShow_Net_Marker_Size(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "marker size", null); }
		public static void HC_QSet_Marker_Symbol(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "marker symbol", Db.Str(value)); }
		public static void HC_QUnSet_Marker_Symbol(CharPointer segment) { Db.Existing(segment).Attrs.Remove("marker symbol"); }
		public static void HC_QShow_Marker_Symbol(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "marker symbol"); }
		public static void HC_QShow_Net_Marker_Symbol(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "marker symbol", null); }
		public static void HC_QSet_Driver_Options(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "driver options", Db.Str(value)); }
		public static void HC_QUnSet_Driver_Options(CharPointer segment) { Db.Existing(segment).Attrs.Remove("driver options"); }
		public static void HC_QShow_Driver_Options(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "driver options"); }
		public static void HC_QShow_Net_Driver_Options(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "driver options", null); }
		public static void HC_QSet_User_Options(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "user options", Db.Str(value)); }
		public static void HC_QUnSet_User_Options(CharPointer segment) { Db.Existing(segment).Attrs.Remove("user options"); }
		public static void HC_QShow_User_Options(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "user options"); }
		public static void HC_QShow_Net_User_Options(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "user options", null); }
		public static void HC_QSet_Window_Pattern(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "window pattern", Db.Str(value)); }
		public static void HC_QUnSet_Window_Pattern(CharPointer segment) { Db.Existing(segment).Attrs.Remove("window pattern"); }
		public static void HC_QShow_Window_Pattern(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "window pattern"); }
		public static void HC_QShow_Net_Window_Pattern(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "window pattern", null); }
		public static void HC_QSet_Unicode_Options(CharPointer segment, CharPointer value) { SetAttr(Db.Existing(segment), "unicode options", Db.Str(value)); }
		public static void HC_QUnSet_Unicode_Options(CharPointer segment) { Db.Existing(segment).Attrs.Remove("unicode options"); }
		public static void HC_QShow_Unicode_Options(CharPointer segment, out string value) { value = ShowAttr(Db.Existing(segment), "unicode options"); }
		public static void HC_QShow_Net_Unicode_Options(CharPointer segment, out string value) { value = NetAttr(Db.Existing(segment), "unicode options", null); }
		public static void HC_QShow_One_Color(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "color", Db.Str(option)); }
		public static void HC_QShow_One_Net_Color(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "color", Db.Str(option)); }
		public static void HC_QUnSet_One_Color(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "color", Db.Str(option)); }
		public static void HC_QShow_One_Visibility(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "visibility", Db.Str(option)); }
		public static void HC_QShow_One_Net_Visibility(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "visibility", Db.Str(option)); }
		public static void HC_QUnSet_One_Visibility(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "visibility", Db.Str(option)); }
		public static void HC_QShow_One_Rendering_Options(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "rendering options", Db.Str(option)); }
		public static void HC_QShow_One_Net_Rendering_Options(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "rendering options", Db.Str(option)); }
		public static void HC_QUnSet_One_Rendering_Options(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "rendering options", Db.Str(option)); }
		public static void HC_QShow_One_Heuristics(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "heuristics", Db.Str(option)); }
		public static void HC_QShow_One_Net_Heuristics(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "heuristics", Db.Str(option)); }
		public static void HC_QUnSet_One_Heuristics(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "heuristics", Db.Str(option)); }
		public static void HC_QShow_One_Driver_Options(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "driver options", Db.Str(option)); }
		public static void HC_QShow_One_Net_Driver_Options(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "driver options", Db.Str(option)); }
		public static void HC_QUnSet_One_Driver_Options(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "driver options", Db.Str(option)); }
		public static void HC_QShow_One_User_Options(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "user options", Db.Str(option)); }
		public static void HC_QShow_One_Net_User_Options(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "user options", Db.Str(option)); }
		public static void HC_QUnSet_One_User_Options(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "user options", Db.Str(option)); }
		public static void HC_QShow_One_Unicode_Options(CharPointer segment, CharPointer option, out string value) { value = ShowOneAttr(Db.Existing(segment), "unicode options", Db.Str(option)); }
		public static void HC_QShow_One_Net_Unicode_Options(CharPointer segment, CharPointer option, out string value) { value = NetAttr(Db.Existing(segment), "unicode options", Db.Str(option)); }
		public static void HC_QUnSet_One_Unicode_Options(CharPointer segment, CharPointer option) { UnSetOneAttr(Db.Existing(segment), "unicode options", Db.Str(option)); }

		#endregion

		#region Open-segment forms

		public static void HC_Set_Color(CharPointer color)
		{
			Frame e = OpenElement;
			string v = Db.Str(color);
			if (e == null) { SetAttr(Db.Current, "color", v); return; }
			if (e.Kind == FrameKind.Vertex) e.Geom.VColors[e.A] = v;
			else if (e.Kind == FrameKind.Face) e.Geom.FColors[e.A] = v;
			else e.Geom.EColors[EdgeId(e.A, e.B)] = v;
		}

		public static void HC_UnSet_Color()
		{
			Frame e = OpenElement;
			if (e == null) { Db.Current.Attrs.Remove("color"); return; }
			if (e.Kind == FrameKind.Vertex) e.Geom.VColors.Remove(e.A);
			else if (e.Kind == FrameKind.Face) e.Geom.FColors.Remove(e.A);
			else e.Geom.EColors.Remove(EdgeId(e.A, e.B));
		}

		/// <summary>The colour of the open vertex, face or edge, else of the open segment; null when unset.</summary>
		public static void HC_Show_Color(out string value)
		{
			// An unset colour gives null here, unlike the engine, which reports an error when a
			// Show asks for a colour that is not set.
			Frame e = OpenElement;
			if (e == null) value = ShowAttr(Db.Current, "color");
			else if (e.Kind == FrameKind.Vertex) e.Geom.VColors.TryGetValue(e.A, out value);
			else if (e.Kind == FrameKind.Face) e.Geom.FColors.TryGetValue(e.A, out value);
			else e.Geom.EColors.TryGetValue(EdgeId(e.A, e.B), out value);
		}


		public static void HC_Set_Normal(float x, float y, float z)
		{
			Frame e = OpenElement;
			if (e == null) throw new InvalidOperationException("HC_Set_Normal: no vertex, face or edge is open");
			float[] n = { x, y, z };
			if (e.Kind == FrameKind.Vertex) e.Geom.VNormals[e.A] = n;
			else if (e.Kind == FrameKind.Face) e.Geom.FNormals[e.A] = n;
			else e.Geom.ENormals[EdgeId(e.A, e.B)] = n;
		}

		public static void HC_UnSet_Normal()
		{
			Frame e = OpenElement;
			if (e == null) throw new InvalidOperationException("HC_UnSet_Normal: no vertex, face or edge is open");
			if (e.Kind == FrameKind.Vertex) e.Geom.VNormals.Remove(e.A);
			else if (e.Kind == FrameKind.Face) e.Geom.FNormals.Remove(e.A);
			else e.Geom.ENormals.Remove(EdgeId(e.A, e.B));
		}

		public static void HC_Set_Visibility(CharPointer list) { SetAttr(Db.Current, "visibility", Db.Str(list)); }
		public static void HC_UnSet_Visibility() { Db.Current.Attrs.Remove("visibility"); }
		public static void HC_Set_Rendering_Options(CharPointer list) { SetAttr(Db.Current, "rendering options", Db.Str(list)); }
		public static void HC_UnSet_Rendering_Options() { Db.Current.Attrs.Remove("rendering options"); }
		public static void HC_Set_Heuristics(CharPointer list) { SetAttr(Db.Current, "heuristics", Db.Str(list)); }
		public static void HC_UnSet_Heuristics() { Db.Current.Attrs.Remove("heuristics"); }
		public static void HC_Set_Line_Pattern(CharPointer pattern) { SetAttr(Db.Current, "line pattern", Db.Str(pattern)); }
		public static void HC_UnSet_Line_Pattern() { Db.Current.Attrs.Remove("line pattern"); }
		public static void HC_Set_Edge_Pattern(CharPointer pattern) { SetAttr(Db.Current, "edge pattern", Db.Str(pattern)); }
		public static void HC_UnSet_Edge_Pattern() { Db.Current.Attrs.Remove("edge pattern"); }
		public static void HC_Set_Face_Pattern(CharPointer pattern) { SetAttr(Db.Current, "face pattern", Db.Str(pattern)); }
		public static void HC_UnSet_Face_Pattern() { Db.Current.Attrs.Remove("face pattern"); }
		public static void HC_Set_Text_Alignment(CharPointer locater) { SetAttr(Db.Current, "text alignment", Db.Str(locater)); }
		public static void HC_Set_Text_Font(CharPointer list) { SetAttr(Db.Current, "text font", Db.Str(list)); }
		public static void HC_UnSet_Text_Font() { Db.Current.Attrs.Remove("text font"); }
		public static void HC_Set_Variable_Line_Weight(CharPointer weight) { SetAttr(Db.Current, "line weight", Db.Str(weight)); }
		public static void HC_UnSet_Line_Weight() { Db.Current.Attrs.Remove("line weight"); }
		public static void HC_Set_Variable_Edge_Weight(CharPointer weight) { SetAttr(Db.Current, "edge weight", Db.Str(weight)); }
		public static void HC_UnSet_Edge_Weight() { Db.Current.Attrs.Remove("edge weight"); }

		#endregion

		#region Colours

		private static readonly Dictionary<string, float[]> ColorNames = new Dictionary<string, float[]>
		{
			{ "black", new float[] { 0, 0, 0 } }, { "white", new float[] { 1, 1, 1 } }, { "red", new float[] { 1, 0, 0 } },
			{ "green", new float[] { 0, 1, 0 } }, { "blue", new float[] { 0, 0, 1 } }, { "yellow", new float[] { 1, 1, 0 } },
			{ "cyan", new float[] { 0, 1, 1 } }, { "magenta", new float[] { 1, 0, 1 } }, { "orange", new float[] { 1, 0.5f, 0 } },
			{ "pink", new float[] { 1, 0.75f, 0.8f } }, { "purple", new float[] { 0.5f, 0, 0.5f } }, { "violet", new float[] { 0.56f, 0, 1 } },
			{ "brown", new float[] { 0.6f, 0.4f, 0.2f } }, { "grey", new float[] { 0.5f, 0.5f, 0.5f } }, { "gray", new float[] { 0.5f, 0.5f, 0.5f } },
			{ "gold", new float[] { 1, 0.84f, 0 } }, { "silver", new float[] { 0.75f, 0.75f, 0.75f } }
		};

		/// <summary>Reads a colour name ("light orange") or "R=1 G=0.5 B=0"; false when it is neither.</summary>
		public static bool HC_Compute_Color(CharPointer color, out float r, out float g, out float b)
		{
			r = g = b = 0;
			float[] c = ParseColor(Db.Str(color));
			if (c == null) return false;
			r = c[0]; g = c[1]; b = c[2];
			return true;
		}

		internal static float[] ParseColor(string text)
		{
			if (text == null) return null;
			string t = text.Trim().ToLowerInvariant().Trim('(', ')').Trim();
			Match m = Regex.Match(t, @"^r\s*=\s*([-+0-9.eE]+)[\s,]+g\s*=\s*([-+0-9.eE]+)[\s,]+b\s*=\s*([-+0-9.eE]+)$");
			if (m.Success)
			{
				float[] v = new float[3];
				for (int i = 0; i < 3; i++)
					if (!float.TryParse(m.Groups[i + 1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return null;
				return v;
			}
			string[] words = Regex.Split(t, @"\s+");
			float[] basic;
			// Only the names in ColorNames, optionally led by "light" or "dark" words, and the
			// R=/G=/B= form are read; the engine also accepts more colour names, other modifier
			// words and other colour-space forms, which this stub rejects with null.
			if (words.Length == 0 || !ColorNames.TryGetValue(words[words.Length - 1], out basic)) return null;
			float[] res = (float[])basic.Clone();
			for (int i = words.Length - 2; i >= 0; i--)
			{
				if (words[i] == "light") for (int j = 0; j < 3; j++) res[j] = (res[j] + 1) / 2;
				else if (words[i] == "dark") for (int j = 0; j < 3; j++) res[j] = res[j] / 2;
				else return null;
			}
			return res;
		}

		#endregion

		#region User data, colour map, text path, window

		public static void HC_Set_User_Data(int index, byte[] data)
		{
			if (data == null) Db.Current.UserData.Remove(index);
			else Db.Current.UserData[index] = (byte[])data.Clone();
		}

		public static void HC_UnSet_One_User_Data(int index) { Db.Current.UserData.Remove(index); }

		/// <summary>The open segment's data at the index; null when none.</summary>
		public static void HC_Show_One_User_Data(int index, out byte[] data)
		{
			byte[] d;
			data = Db.Current.UserData.TryGetValue(index, out d) ? (byte[])d.Clone() : null;
		}

		/// <summary>The data at the index on the open segment or its nearest owner that has it; null when none.</summary>
		public static void HC_Show_One_Net_User_Data(int index, out byte[] data)
		{
			data = null;
			for (Seg s = Db.Current; s != null; s = s.Owner)
			{
				byte[] d;
				if (s.UserData.TryGetValue(index, out d)) { data = (byte[])d.Clone(); return; }
			}
		}

		public static void HC_Set_Color_Map(CharPointer colors) { Db.Current.ColorMap = Db.Str(colors); }

		public static void HC_QShow_Color_Map(CharPointer segment, out string colors) { colors = Db.Existing(segment).ColorMap; }

		public static void HC_QSet_Text_Path(CharPointer segment, float x, float y, float z) { Db.Existing(segment).TextPath = new[] { x, y, z }; }

		public static void HC_QUnSet_Text_Path(CharPointer segment) { Db.Existing(segment).TextPath = null; }

		public static void HC_QSet_Window(CharPointer segment, float left, float right, float bottom, float top)
		{
			if (left >= right || bottom >= top) throw new ArgumentException("HC_QSet_Window: empty window");
			Db.Existing(segment).Window = new[] { left, right, bottom, top };
		}

		public static void HC_QUnSet_Window(CharPointer segment) { Db.Existing(segment).Window = null; }

		/// <summary>The segment's own window, else the nearest owner's, else -1, 1, -1, 1.</summary>
		public static void HC_QShow_Window(CharPointer segment, out float left, out float right, out float bottom, out float top)
		{
			float[] w = null;
			for (Seg s = Db.Existing(segment); s != null && w == null; s = s.Owner) w = s.Window;
			w = w ?? new float[] { -1, 1, -1, 1 };
			left = w[0]; right = w[1]; bottom = w[2]; top = w[3];
		}

		#endregion

		#region Textures, glyphs, line styles

		private static string DefName(CharPointer name)
		{
			string n = Db.Lower(Db.Str(name));
			if (string.IsNullOrEmpty(n)) throw new ArgumentException("a definition needs a name");
			return n;
		}

		public static void HC_Define_Texture(CharPointer name, CharPointer definition) { Db.GlobalTextures[DefName(name)] = Db.Str(definition) ?? ""; }

		public static void HC_UnDefine_Texture(CharPointer name) { Db.GlobalTextures.Remove(DefName(name)); }

		public static void HC_Define_Local_Texture(CharPointer name, CharPointer definition) { Db.Current.Textures[DefName(name)] = Db.Str(definition) ?? ""; }

		public static void HC_UnDefine_Local_Texture(CharPointer name) { Db.Current.Textures.Remove(DefName(name)); }

		public static void HC_Show_Texture(CharPointer name, out string definition)
		{
			string d;
			definition = Db.GlobalTextures.TryGetValue(DefName(name), out d) ? d : null;
		}

		public static void HC_QShow_Local_Texture(CharPointer segment, CharPointer name, out string definition)
		{
			string d;
			definition = Db.Existing(segment).Textures.TryGetValue(DefName(name), out d) ? d : null;
		}

		/// <summary>Defines a glyph in the open segment; data holds size bytes (the whole array when size is larger).</summary>
		public static void HC_Define_Glyph(CharPointer name, int size, sbyte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			int n = Math.Min(Math.Max(size, 0), data.Length);
			sbyte[] copy = new sbyte[n];
			Array.Copy(data, copy, n);
			Db.Current.Glyphs[DefName(name)] = copy;
		}

		public static void HC_UnDefine_Glyph(CharPointer name) { Db.Current.Glyphs.Remove(DefName(name)); }

		/// <summary>The glyph defined on the segment; null when none.</summary>
		public static void HC_QShow_Glyph(CharPointer segment, CharPointer name, out sbyte[] data)
		{
			sbyte[] d;
			data = Db.Existing(segment).Glyphs.TryGetValue(DefName(name), out d) ? (sbyte[])d.Clone() : null;
		}

		public static void HC_Define_Line_Style(CharPointer name, CharPointer definition) { Db.Current.LineStyles[DefName(name)] = Db.Str(definition) ?? ""; }

		public static void HC_UnDefine_Line_Style(CharPointer name) { Db.Current.LineStyles.Remove(DefName(name)); }

		public static void HC_QShow_Line_Style(CharPointer segment, CharPointer name, out string definition)
		{
			string d;
			definition = Db.Existing(segment).LineStyles.TryGetValue(DefName(name), out d) ? d : null;
		}

		#endregion
	}
}

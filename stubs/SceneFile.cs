// Stand-in for the native 3D engine and its binding (no drawing): the stand-in's own plain text scene file, written and read by Native.Write/Read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace QUADATO.Harness.Interop
{
	/*
	 * One record per line, fields separated by tabs; strings escape \, tab, newline and carriage return, null is \N.
	 *   QUADATO-STANDIN-SCENE 1              first line
	 *   seg <name> ... end                   a child segment and what it holds
	 *   attr <name> <value>, userdata <index> <base64>, texture|linestyle <name> <definition>, glyph <name> <base64>,
	 *   camera <11 floats> <projection>, matrix|texmatrix <16 floats>, window <4>, textpath <3>, colormap <value>
	 *   geom <type> <id> ... endgeom         a geometry: one line per field, "lod <level>" ... "endlod" for its levels
	 *   seglod <level> ... endlod            a segment's level of detail
	 * Include and style targets are written as "model:<path below the model>" or an absolute path; references
	 * and string cursors point at the id of a geometry in the same file.
	 */
	internal static class SceneFile
	{
		private const string Header = "QUADATO-STANDIN-SCENE 1";

		private static string Esc(string s)
		{
			if (s == null) return "\\N";
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unesc(string s)
		{
			if (s == "\\N") return null;
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}

		private static string F(IEnumerable<float> v) { return string.Join(" ", v.Select(x => x.ToString("R", CultureInfo.InvariantCulture))); }

		private static float[] Floats(string s)
		{
			return s.Length == 0 ? new float[0] : s.Split(' ').Select(x => float.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
		}

		private static int I(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }

		#region Write

		private sealed class Writer
		{
			public readonly List<string> Lines = new List<string> { Header };
			public readonly Dictionary<long, int> Ids = new Dictionary<long, int>();
			public Seg Model;

			public void Line(params string[] fields) { Lines.Add(string.Join("\t", fields)); }

			public string TargetPath(Seg t)
			{
				if (Db.IsInside(t, Model))
				{
					List<string> names = new List<string>();
					for (Seg c = t; c != Model; c = c.Owner) names.Insert(0, c.Name == null ? "@" : c.Name);
					return "model:" + string.Join("/", names);
				}
				return Db.PathOf(t);
			}
		}

		internal static bool Write(Seg model, string file)
		{
			Writer w = new Writer { Model = model };
			foreach (Item it in Db.Subtree(model)) if (it is Geom) w.Ids[it.Key] = w.Ids.Count + 1;
			WriteSegBody(w, model);
			try { File.WriteAllLines(file, w.Lines, new UTF8Encoding(false)); }
			catch (IOException) { return false; }
			catch (UnauthorizedAccessException) { return false; }
			return true;
		}

		private static void WriteSegBody(Writer w, Seg s)
		{
			foreach (KeyValuePair<string, List<Opt>> a in s.Attrs) w.Line("attr", Esc(a.Key), Esc(string.Join(", ", a.Value.Select(o => o.Text))));
			foreach (KeyValuePair<int, byte[]> u in s.UserData) w.Line("userdata", u.Key.ToString(CultureInfo.InvariantCulture), Convert.ToBase64String(u.Value));
			foreach (KeyValuePair<string, string> t in s.Textures) w.Line("texture", Esc(t.Key), Esc(t.Value));
			foreach (KeyValuePair<string, string> t in s.LineStyles) w.Line("linestyle", Esc(t.Key), Esc(t.Value));
			foreach (KeyValuePair<string, sbyte[]> t in s.Glyphs) w.Line("glyph", Esc(t.Key), Convert.ToBase64String(t.Value.Select(x => (byte)x).ToArray()));
			if (s.Camera != null) w.Line("camera", F(s.Camera.Pos.Concat(s.Camera.Tgt).Concat(s.Camera.Up).Concat(new[] { s.Camera.W, s.Camera.H })), Esc(s.Camera.Proj));
			if (s.Matrix != null) w.Line("matrix", F(s.Matrix));
			if (s.TexMatrix != null) w.Line("texmatrix", F(s.TexMatrix));
			if (s.Window != null) w.Line("window", F(s.Window));
			if (s.TextPath != null) w.Line("textpath", F(s.TextPath));
			if (s.ColorMap != null) w.Line("colormap", Esc(s.ColorMap));
			foreach (Item it in s.Children)
			{
				if (it is Seg)
				{
					w.Line("seg", Esc(((Seg)it).Name));
					WriteSegBody(w, (Seg)it);
					w.Line("end");
				}
				else WriteGeom(w, (Geom)it);
			}
			foreach (KeyValuePair<int, List<Item>> l in s.Lods)
			{
				w.Line("seglod", l.Key.ToString(CultureInfo.InvariantCulture));
				foreach (Item it in l.Value) WriteGeom(w, (Geom)it);
				w.Line("endlod");
			}
		}

		private static void WriteGeom(Writer w, Geom g)
		{
			int id;
			w.Ids.TryGetValue(g.Key, out id);
			w.Line("geom", Esc(g.Type), id.ToString(CultureInfo.InvariantCulture));
			if (g.P != null) w.Line("P", F(g.P));
			if (g.Q != null) w.Line("Q", F(g.Q));
			if (g.K1 != null) w.Line("K1", F(g.K1));
			if (g.K2 != null) w.Line("K2", F(g.K2));
			if (g.F != null) w.Line("F", string.Join(" ", g.F.Select(x => x.ToString(CultureInfo.InvariantCulture))));
			w.Line("num", F(new[] { g.R, g.Start, g.End }), string.Join(" ", new[] { g.N1, g.N2, g.Deg, g.Deg2, g.PWidth }.Select(x => x.ToString(CultureInfo.InvariantCulture))));
			if (g.S != null) w.Line("S", Esc(g.S));
			if (g.Name != null) w.Line("Name", Esc(g.Name));
			if (g.Data != null) w.Line("Data", Convert.ToBase64String(g.Data));
			foreach (KeyValuePair<int, float[]> kv in g.VNormals) w.Line("vnormal", kv.Key.ToString(CultureInfo.InvariantCulture), F(kv.Value));
			foreach (KeyValuePair<int, float[]> kv in g.FNormals) w.Line("fnormal", kv.Key.ToString(CultureInfo.InvariantCulture), F(kv.Value));
			foreach (KeyValuePair<int, float[]> kv in g.VParams) w.Line("vparam", kv.Key.ToString(CultureInfo.InvariantCulture), F(kv.Value));
			foreach (KeyValuePair<int, string> kv in g.VColors) w.Line("vcolor", kv.Key.ToString(CultureInfo.InvariantCulture), Esc(kv.Value));
			foreach (KeyValuePair<int, string> kv in g.FColors) w.Line("fcolor", kv.Key.ToString(CultureInfo.InvariantCulture), Esc(kv.Value));
			foreach (KeyValuePair<long, string> kv in g.EColors) w.Line("ecolor", kv.Key.ToString(CultureInfo.InvariantCulture), Esc(kv.Value));
			foreach (KeyValuePair<long, float[]> kv in g.ENormals) w.Line("enormal", kv.Key.ToString(CultureInfo.InvariantCulture), F(kv.Value));
			if (g.Target != -1)
			{
				Item t = Db.Find(g.Target);
				int tid;
				if (t is Seg) w.Line("target", Esc(w.TargetPath((Seg)t)));
				else if (t != null && w.Ids.TryGetValue(t.Key, out tid)) w.Line("targetid", tid.ToString(CultureInfo.InvariantCulture));
			}
			foreach (KeyValuePair<int, List<Item>> l in g.Lods)
			{
				w.Line("lod", l.Key.ToString(CultureInfo.InvariantCulture));
				foreach (Item it in l.Value) WriteGeom(w, (Geom)it);
				w.Line("endlod");
			}
			w.Line("endgeom");
		}

		#endregion

		#region Read

		private sealed class Reader
		{
			public string[] Lines;
			public int Pos;
			public Seg Model;
			public readonly Dictionary<int, Geom> ById = new Dictionary<int, Geom>();
			public readonly List<KeyValuePair<Geom, string>> SegTargets = new List<KeyValuePair<Geom, string>>();
			public readonly List<KeyValuePair<Geom, int>> GeomTargets = new List<KeyValuePair<Geom, int>>();

			public string[] Next()
			{
				if (Pos >= Lines.Length) throw new InvalidDataException("the scene file ends early");
				return Lines[Pos++].Split('\t');
			}
		}

		internal static bool Read(Seg model, string file)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file)) return false;
			string[] lines = File.ReadAllLines(file, Encoding.UTF8);
			if (lines.Length == 0 || lines[0] != Header) return false;
			foreach (Item it in model.Children.ToList()) Db.Delete(it);
			foreach (List<Item> l in model.Lods.Values.ToList()) foreach (Item it in l.ToList()) Db.Delete(it);
			model.Lods.Clear();
			Db.ClearAttributes(model);
			Reader r = new Reader { Lines = lines.Skip(1).Where(l => l.Length > 0).ToArray(), Model = model };
			try
			{
				ReadSegBody(r, model, null);
				foreach (KeyValuePair<Geom, string> t in r.SegTargets)
				{
					Seg target = t.Value.StartsWith("model:") ? Db.Resolve(t.Value.Substring(6).Length == 0 ? "." : t.Value.Substring(6), true, model) : Db.Resolve(t.Value, true, Db.Root);
					t.Key.Target = target.Key;
				}
				foreach (KeyValuePair<Geom, int> t in r.GeomTargets)
				{
					Geom target;
					if (r.ById.TryGetValue(t.Value, out target)) t.Key.Target = target.Key;
					else Db.Delete(t.Key);
				}
			}
			catch (Exception e) when (e is FormatException || e is InvalidDataException || e is IndexOutOfRangeException)
			{
				return false;
			}
			return true;
		}

		/// <summary>Reads records into s until "end" (or the end of the file when terminator is null).</summary>
		private static void ReadSegBody(Reader r, Seg s, string terminator)
		{
			while (true)
			{
				if (terminator == null && r.Pos >= r.Lines.Length) return;
				string[] f = r.Next();
				switch (f[0])
				{
					case "end":
						if (terminator != "end") throw new InvalidDataException("unexpected end");
						return;
					case "attr": s.Attrs[Unesc(f[1])] = Module1.ParseOptions(Unesc(f[2]), Unesc(f[1])); break;
					case "userdata": s.UserData[I(f[1])] = Convert.FromBase64String(f[2]); break;
					case "texture": s.Textures[Unesc(f[1])] = Unesc(f[2]); break;
					case "linestyle": s.LineStyles[Unesc(f[1])] = Unesc(f[2]); break;
					case "glyph": s.Glyphs[Unesc(f[1])] = Convert.FromBase64String(f[2]).Select(x => (sbyte)x).ToArray(); break;
					case "camera":
					{
						float[] v = Floats(f[1]);
						s.Camera = new Camera { Pos = Db.Take(v, 0, 3), Tgt = Db.Take(v, 3, 3), Up = Db.Take(v, 6, 3), W = v[9], H = v[10], Proj = Unesc(f[2]) };
						break;
					}
					case "matrix": s.Matrix = Floats(f[1]); break;
					case "texmatrix": s.TexMatrix = Floats(f[1]); break;
					case "window": s.Window = Floats(f[1]); break;
					case "textpath": s.TextPath = Floats(f[1]); break;
					case "colormap": s.ColorMap = Unesc(f[1]); break;
					case "seg": ReadSegBody(r, Db.NewSeg(s, Unesc(f[1])), "end"); break;
					case "geom": s.Children.Add(ReadGeom(r, f, s, null)); break;
					case "seglod":
					{
						List<Item> list = new List<Item>();
						s.Lods[I(f[1])] = list;
						for (string[] h = r.Next(); h[0] != "endlod"; h = r.Next()) list.Add(ReadGeom(r, h, s, s));
						break;
					}
					default: throw new InvalidDataException("unknown record " + f[0]);
				}
			}
		}

		private static Geom ReadGeom(Reader r, string[] head, Seg owner, Item lodOf)
		{
			if (head[0] != "geom") throw new InvalidDataException("a geometry was expected");
			Geom g = new Geom { Type = Unesc(head[1]), Key = Db.NewKey(), Owner = owner, LodOf = lodOf };
			Db.Items[g.Key] = g;
			int id = I(head[2]);
			if (id > 0) r.ById[id] = g;
			while (true)
			{
				string[] f = r.Next();
				switch (f[0])
				{
					case "endgeom": return g;
					case "P": g.P = Floats(f[1]); break;
					case "Q": g.Q = Floats(f[1]); break;
					case "K1": g.K1 = Floats(f[1]); break;
					case "K2": g.K2 = Floats(f[1]); break;
					case "F": g.F = f[1].Length == 0 ? new int[0] : f[1].Split(' ').Select(I).ToArray(); break;
					case "num":
					{
						float[] v = Floats(f[1]);
						int[] n = f[2].Split(' ').Select(I).ToArray();
						g.R = v[0]; g.Start = v[1]; g.End = v[2];
						g.N1 = n[0]; g.N2 = n[1]; g.Deg = n[2]; g.Deg2 = n[3]; g.PWidth = n[4];
						break;
					}
					case "S": g.S = Unesc(f[1]); break;
					case "Name": g.Name = Unesc(f[1]); break;
					case "Data": g.Data = Convert.FromBase64String(f[1]); break;
					case "vnormal": g.VNormals[I(f[1])] = Floats(f[2]); break;
					case "fnormal": g.FNormals[I(f[1])] = Floats(f[2]); break;
					case "vparam": g.VParams[I(f[1])] = Floats(f[2]); break;
					case "vcolor": g.VColors[I(f[1])] = Unesc(f[2]); break;
					case "fcolor": g.FColors[I(f[1])] = Unesc(f[2]); break;
					case "ecolor": g.EColors[long.Parse(f[1], CultureInfo.InvariantCulture)] = Unesc(f[2]); break;
					case "enormal": g.ENormals[long.Parse(f[1], CultureInfo.InvariantCulture)] = Floats(f[2]); break;
					case "target": r.SegTargets.Add(new KeyValuePair<Geom, string>(g, Unesc(f[1]))); break;
					case "targetid": r.GeomTargets.Add(new KeyValuePair<Geom, int>(g, I(f[1]))); break;
					case "lod":
					{
						List<Item> list = new List<Item>();
						g.Lods[I(f[1])] = list;
						for (string[] h = r.Next(); h[0] != "endlod"; h = r.Next()) list.Add(ReadGeom(r, h, owner, g));
						break;
					}
					default: throw new InvalidDataException("unknown field " + f[0]);
				}
			}
		}

		#endregion
	}
}

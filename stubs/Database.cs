// Stand-in for the native 3D engine and its binding (no drawing): the in-memory scene database (items, segments, paths, the open stack).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QUADATO.Harness.Interop
{
	/// <summary>Anything with a key: a segment or a geometry (includes, styles and references are geometry-like items).</summary>
	internal class Item
	{
		public long Key;
		public string Type;
		public Seg Owner;
	}

	/// <summary>One stored attribute item: its lower-case singular key ("" for a whole value) and its text.</summary>
	internal sealed class Opt
	{
		public string Key;
		public string Text;
	}

	internal sealed class Camera
	{
		public float[] Pos = { 0, 0, -5 };
		public float[] Tgt = { 0, 0, 0 };
		public float[] Up = { 0, 1, 0 };
		public float W = 2, H = 2;
		public string Proj = "perspective";

		public Camera Clone()
		{
			return new Camera { Pos = (float[])Pos.Clone(), Tgt = (float[])Tgt.Clone(), Up = (float[])Up.Clone(), W = W, H = H, Proj = Proj };
		}
	}

	internal sealed class Seg : Item
	{
		public string Name;
		public List<Item> Children = new List<Item>();
		public Dictionary<string, List<Opt>> Attrs = new Dictionary<string, List<Opt>>();
		public SortedDictionary<int, byte[]> UserData = new SortedDictionary<int, byte[]>();
		public Dictionary<string, string> Textures = new Dictionary<string, string>();
		public Dictionary<string, sbyte[]> Glyphs = new Dictionary<string, sbyte[]>();
		public Dictionary<string, string> LineStyles = new Dictionary<string, string>();
		public Camera Camera;
		public float[] Matrix;
		public float[] TexMatrix;
		public float[] Window;
		public float[] TextPath;
		public string ColorMap;
		public SortedDictionary<int, List<Item>> Lods = new SortedDictionary<int, List<Item>>();

		public Seg() { Type = "segment"; }

		public IEnumerable<Seg> SubSegments { get { return Children.OfType<Seg>(); } }
	}

	/// <summary>A geometry; which fields are used depends on its type (see Module1.Geometry.cs).</summary>
	internal sealed class Geom : Item
	{
		public float[] P;
		public float[] Q;
		public float[] K1;
		public float[] K2;
		public int[] F;
		public float R, Start, End;
		public string S;
		public string Name;
		public int N1, N2, Deg, Deg2;
		public byte[] Data;
		public long Target = -1;
		public Dictionary<int, float[]> VNormals = new Dictionary<int, float[]>();
		public Dictionary<int, float[]> FNormals = new Dictionary<int, float[]>();
		public Dictionary<int, string> VColors = new Dictionary<int, string>();
		public Dictionary<int, string> FColors = new Dictionary<int, string>();
		public Dictionary<long, string> EColors = new Dictionary<long, string>();
		public Dictionary<long, float[]> ENormals = new Dictionary<long, float[]>();
		public Dictionary<int, float[]> VParams = new Dictionary<int, float[]>();
		public int PWidth;
		public SortedDictionary<int, List<Item>> Lods = new SortedDictionary<int, List<Item>>();
		/// <summary>The shell or segment whose LOD list holds this item, else null.</summary>
		public Item LodOf;

		public Geom Clone()
		{
			Geom g = (Geom)MemberwiseClone();
			g.P = (float[])P?.Clone(); g.Q = (float[])Q?.Clone(); g.K1 = (float[])K1?.Clone(); g.K2 = (float[])K2?.Clone();
			g.F = (int[])F?.Clone(); g.Data = (byte[])Data?.Clone();
			g.VNormals = new Dictionary<int, float[]>(VNormals); g.FNormals = new Dictionary<int, float[]>(FNormals);
			g.VColors = new Dictionary<int, string>(VColors); g.FColors = new Dictionary<int, string>(FColors);
			g.EColors = new Dictionary<long, string>(EColors); g.ENormals = new Dictionary<long, float[]>(ENormals);
			g.VParams = new Dictionary<int, float[]>(VParams);
			g.Lods = new SortedDictionary<int, List<Item>>();
			return g;
		}
	}

	internal enum FrameKind { Segment, Geometry, Lod, Vertex, Face, Edge }

	internal sealed class Frame
	{
		public FrameKind Kind;
		public Seg Seg;
		public Geom Geom;
		public List<Item> Lod;
		public Item LodOwner;
		public int A, B;
	}

	/// <summary>The database: every item by key, the root, the open stack and the searches.</summary>
	internal static class Db
	{
		internal static readonly Dictionary<long, Item> Items = new Dictionary<long, Item>();
		internal static long NextKey = 0x1000;
		internal static Seg Root = NewRoot();
		internal static readonly List<Frame> Stack = new List<Frame>();
		internal static readonly List<KeyValuePair<string, long>[]> Searches = new List<KeyValuePair<string, long>[]>();
		internal static readonly List<int> SearchPos = new List<int>();
		internal static readonly Dictionary<string, string> GlobalTextures = new Dictionary<string, string>();

		internal static readonly string[] GeometryTypes = {
			"line", "marker", "polyline", "polygon", "circle", "circular arc", "circular chord", "circular wedge", "ellipse",
			"elliptical arc", "cylinder", "polycylinder", "sphere", "shell", "mesh", "grid", "image", "text", "string cursor",
			"nurbs curve", "nurbs surface", "cutting plane", "cutting section", "distant light", "local light", "spot light" };

		private static Seg NewRoot()
		{
			Seg r = new Seg { Key = NextKey++, Name = "" };
			Items[r.Key] = r;
			return r;
		}

		internal static void Reset()
		{
			Items.Clear();
			Stack.Clear();
			Searches.Clear();
			SearchPos.Clear();
			GlobalTextures.Clear();
			Root = NewRoot();
		}

		// ---- keys ----

		internal static long NewKey() { return NextKey++; }

		internal static Item Find(long key)
		{
			Item it;
			return Items.TryGetValue(key, out it) ? it : null;
		}

		internal static Item GetItem(long key)
		{
			Item it = Find(key);
			if (it == null) throw new InvalidOperationException("unknown key " + key.ToString("x"));
			return it;
		}

		internal static Seg GetSeg(long key)
		{
			Seg s = Find(key) as Seg;
			if (s == null) throw new InvalidOperationException("key " + key.ToString("x") + " is not a segment");
			return s;
		}

		/// <summary>The geometry of the key; with types given, it must be one of them.</summary>
		internal static Geom GetGeom(long key, params string[] types)
		{
			Geom g = Find(key) as Geom;
			if (g == null) throw new InvalidOperationException("key " + key.ToString("x") + " is not a geometry");
			if (types.Length > 0 && Array.IndexOf(types, g.Type) < 0)
				throw new InvalidOperationException("key " + key.ToString("x") + " is a " + g.Type + ", not a " + string.Join("/", types));
			return g;
		}

		// ---- names and paths ----

		internal static string Str(CharPointer p) { return p.Value; }

		internal static string Lower(string s) { return s?.Trim().ToLowerInvariant(); }

		internal static string PathOf(Seg s)
		{
			if (s == Root) return "/";
			string own = s.Owner == Root ? "" : PathOf(s.Owner);
			return own + "/" + (s.Name ?? "@" + s.Key.ToString("x"));
		}

		/// <summary>The segment that inserts, sets and relative paths refer to: the innermost open one, else the root.</summary>
		internal static Seg Current
		{
			get
			{
				for (int i = Stack.Count - 1; i >= 0; i--)
					if (Stack[i].Kind == FrameKind.Segment) return Stack[i].Seg;
				return Root;
			}
		}

		internal static Seg NewSeg(Seg owner, string name)
		{
			Seg s = new Seg { Key = NewKey(), Name = name, Owner = owner };
			Items[s.Key] = s;
			owner.Children.Add(s);
			return s;
		}

		private static string CleanPart(string part)
		{
			string p = part.Trim();
			if (p.Length >= 2 && (p[0] == '\'' || p[0] == '"') && p[p.Length - 1] == p[0]) p = p.Substring(1, p.Length - 2);
			return p.ToLowerInvariant();
		}

		/// <summary>Maps "?Include Library/x" to "/include library/x" and any other "?name" to "/name".</summary>
		private static string Expand(string path)
		{
			string p = path.Trim();
			if (p.StartsWith("?"))
			{
				int slash = p.IndexOf('/');
				string head = slash < 0 ? p.Substring(1) : p.Substring(1, slash - 1);
				p = "/" + head + (slash < 0 ? "" : p.Substring(slash));
			}
			return p;
		}

		/// <summary>Finds (or, with create, makes) the segment of a path; null when it is missing. When an owner has two
		/// children of one name (after a move or copy), the one added last answers.</summary>
		internal static Seg Resolve(string path, bool create, Seg start = null)
		{
			if (path == null) return start ?? Current;
			string p = Expand(path);
			Seg cur = start ?? Current;
			if (p.StartsWith("/")) { cur = Root; p = p.Substring(1); }
			foreach (string raw in p.Split('/'))
			{
				string part = CleanPart(raw);
				if (part.Length == 0 || part == ".") continue;
				if (part == "..") { cur = cur.Owner ?? cur; continue; }
				if (part.StartsWith("@"))
				{
					long k;
					if (!long.TryParse(part.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out k)) return null;
					cur = Find(k) as Seg;
					if (cur == null) return null;
					continue;
				}
				Seg child = cur.SubSegments.LastOrDefault(c => c.Name == part);
				if (child == null)
				{
					if (!create) return null;
					child = NewSeg(cur, part);
				}
				cur = child;
			}
			return cur;
		}

		/// <summary>Like Resolve without create, but a missing segment throws.</summary>
		internal static Seg Existing(CharPointer path)
		{
			string p = Str(path);
			Seg s = Resolve(p, false);
			if (s == null) throw new InvalidOperationException("no segment \"" + p + "\"");
			return s;
		}

		/// <summary>The segments a source path names: a trailing "/*" means all children of the prefix.</summary>
		internal static List<Seg> ResolveMany(string path)
		{
			string p = path.Trim();
			if (p == "*" || p.EndsWith("/*"))
			{
				Seg owner = p == "*" ? Current : Resolve(p.Substring(0, p.Length - 2), false);
				return owner == null ? new List<Seg>() : owner.SubSegments.ToList();
			}
			Seg s = Resolve(p, false);
			return s == null ? new List<Seg>() : new List<Seg> { s };
		}

		// ---- tree edits ----

		internal static bool IsInside(Seg s, Seg maybeAncestor)
		{
			for (Seg c = s; c != null; c = c.Owner)
				if (c == maybeAncestor) return true;
			return false;
		}

		internal static void Detach(Item it)
		{
			Geom g = it as Geom;
			if (g != null && g.LodOf != null)
			{
				SortedDictionary<int, List<Item>> lods = g.LodOf is Geom ? ((Geom)g.LodOf).Lods : ((Seg)g.LodOf).Lods;
				foreach (List<Item> l in lods.Values) l.Remove(it);
				g.LodOf = null;
			}
			else if (it.Owner != null)
				it.Owner.Children.Remove(it);
		}

		internal static void Attach(Item it, Seg owner)
		{
			Detach(it);
			it.Owner = owner;
			owner.Children.Add(it);
			if (it is Seg) foreach (Item d in Subtree((Seg)it)) if (d is Geom && ((Geom)d).LodOf == null && d.Owner == null) d.Owner = owner;
		}

		internal static IEnumerable<Item> Subtree(Seg s)
		{
			yield return s;
			foreach (Item c in s.Children.ToList())
			{
				if (c is Seg) { foreach (Item d in Subtree((Seg)c)) yield return d; }
				else
				{
					yield return c;
					foreach (Item l in LodItems(c)) yield return l;
				}
			}
			foreach (List<Item> l in s.Lods.Values) foreach (Item i in l) { yield return i; foreach (Item x in LodItems(i)) yield return x; }
		}

		private static IEnumerable<Item> LodItems(Item it)
		{
			Geom g = it as Geom;
			if (g == null) yield break;
			foreach (List<Item> l in g.Lods.Values) foreach (Item i in l) { yield return i; foreach (Item x in LodItems(i)) yield return x; }
		}

		/// <summary>Deletes an item, all below it, and the includes, styles and references that point at what went.</summary>
		internal static void Delete(Item it)
		{
			if (it == Root) { foreach (Item c in Root.Children.ToList()) Delete(c); ClearAttributes(Root); return; }
			List<Item> gone = it is Seg ? Subtree((Seg)it).ToList() : new List<Item> { it }.Concat(LodItems(it)).ToList();
			Detach(it);
			HashSet<long> keys = new HashSet<long>();
			foreach (Item g in gone) { Items.Remove(g.Key); keys.Add(g.Key); }
			foreach (Item pointer in Items.Values.OfType<Geom>().Where(g => g.Target != -1 && keys.Contains(g.Target) && g.Type != "string cursor").ToList())
				Delete(pointer);
			Stack.RemoveAll(f => (f.Seg != null && keys.Contains(f.Seg.Key)) || (f.Geom != null && keys.Contains(f.Geom.Key)));
		}

		internal static void ClearAttributes(Seg s)
		{
			s.Attrs.Clear();
			s.UserData.Clear();
			s.Textures.Clear();
			s.Glyphs.Clear();
			s.LineStyles.Clear();
			s.Camera = null;
			s.Matrix = null;
			s.TexMatrix = null;
			s.Window = null;
			s.TextPath = null;
			s.ColorMap = null;
		}

		/// <summary>Copies a segment with all its contents under a new owner; new keys throughout.</summary>
		internal static Seg CopySeg(Seg src, Seg owner, string name)
		{
			Seg c = NewSeg(owner, name);
			foreach (KeyValuePair<string, List<Opt>> a in src.Attrs)
				c.Attrs[a.Key] = a.Value.Select(o => new Opt { Key = o.Key, Text = o.Text }).ToList();
			foreach (KeyValuePair<int, byte[]> u in src.UserData) c.UserData[u.Key] = (byte[])u.Value.Clone();
			foreach (KeyValuePair<string, string> t in src.Textures) c.Textures[t.Key] = t.Value;
			foreach (KeyValuePair<string, sbyte[]> t in src.Glyphs) c.Glyphs[t.Key] = (sbyte[])t.Value.Clone();
			foreach (KeyValuePair<string, string> t in src.LineStyles) c.LineStyles[t.Key] = t.Value;
			c.Camera = src.Camera?.Clone();
			c.Matrix = (float[])src.Matrix?.Clone();
			c.TexMatrix = (float[])src.TexMatrix?.Clone();
			c.Window = (float[])src.Window?.Clone();
			c.TextPath = (float[])src.TextPath?.Clone();
			c.ColorMap = src.ColorMap;
			foreach (Item it in src.Children.ToList())
			{
				if (it is Seg) CopySeg((Seg)it, c, ((Seg)it).Name);
				else { Geom g = CopyGeom((Geom)it, c); c.Children.Add(g); }
			}
			foreach (KeyValuePair<int, List<Item>> l in src.Lods)
				c.Lods[l.Key] = l.Value.Select(i => { Geom g = CopyGeom((Geom)i, c); g.LodOf = c; return (Item)g; }).ToList();
			return c;
		}

		internal static Geom CopyGeom(Geom src, Seg owner)
		{
			Geom g = src.Clone();
			g.Key = NewKey();
			g.Owner = owner;
			g.LodOf = null;
			Items[g.Key] = g;
			foreach (KeyValuePair<int, List<Item>> l in src.Lods)
				g.Lods[l.Key] = l.Value.Select(i => { Geom x = CopyGeom((Geom)i, owner); x.LodOf = g; return (Item)x; }).ToList();
			return g;
		}

		// ---- the open stack ----

		internal static Frame Top { get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; } }

		internal static void Push(Frame f) { Stack.Add(f); }

		internal static Frame Pop(FrameKind kind, string what)
		{
			Frame f = Top;
			if (f == null || f.Kind != kind) throw new InvalidOperationException("HC_Close_" + what + ": no " + what.ToLowerInvariant() + " is open");
			Stack.RemoveAt(Stack.Count - 1);
			return f;
		}

		/// <summary>Adds a new geometry to the open LOD when one is open, else to the open segment.</summary>
		internal static Geom Insert(Geom g)
		{
			g.Key = NewKey();
			Items[g.Key] = g;
			for (int i = Stack.Count - 1; i >= 0; i--)
			{
				Frame f = Stack[i];
				if (f.Kind == FrameKind.Lod)
				{
					g.Owner = f.LodOwner is Seg ? (Seg)f.LodOwner : f.LodOwner.Owner;
					g.LodOf = f.LodOwner;
					f.Lod.Add(g);
					return g;
				}
				if (f.Kind == FrameKind.Segment) break;
			}
			Seg s = Current;
			g.Owner = s;
			s.Children.Add(g);
			return g;
		}

		/// <summary>The list of an open LOD, when the top of the stack is one.</summary>
		internal static List<Item> OpenLod { get { Frame f = Top; return f != null && f.Kind == FrameKind.Lod ? f.Lod : null; } }

		// ---- contents ----

		/// <summary>Turns a filter ("segments, lines", "geometry", "everything") into a test on item types.</summary>
		internal static Func<string, bool> Filter(string filter)
		{
			if (string.IsNullOrWhiteSpace(filter)) return t => true;
			HashSet<string> types = new HashSet<string>();
			bool all = false, geometry = false;
			foreach (string raw in filter.Split(','))
			{
				string w = Lower(raw);
				if (w.Length == 0) continue;
				if (w == "everything" || w == "all") { all = true; continue; }
				if (w == "geometry" || w == "geometries") { geometry = true; continue; }
				if (w == "subsegment" || w == "subsegments") { types.Add("segment"); continue; }
				if (w == "light" || w == "lights") { types.Add("distant light"); types.Add("local light"); types.Add("spot light"); continue; }
				types.Add(Singular(w));
			}
			return t => all || types.Contains(t) || (geometry && Array.IndexOf(GeometryTypes, t) >= 0);
		}

		internal static string Singular(string w)
		{
			string[] known = GeometryTypes.Concat(new[] { "segment", "include", "style", "reference" }).ToArray();
			if (known.Contains(w)) return w;
			if (w.EndsWith("s") && known.Contains(w.Substring(0, w.Length - 1))) return w.Substring(0, w.Length - 1);
			if (w.EndsWith("es") && known.Contains(w.Substring(0, w.Length - 2))) return w.Substring(0, w.Length - 2);
			return w;
		}

		internal static IEnumerable<Item> Contents(Seg s, string filter)
		{
			Func<string, bool> f = Filter(filter);
			return s.Children.Where(i => f(i.Type)).ToList();
		}

		// ---- small numeric helpers ----

		internal static float[] Take(float[] a, int offset, int count)
		{
			float[] r = new float[count];
			Array.Copy(a, offset, r, 0, count);
			return r;
		}

		internal static float[] Need(float[] a, int count, string what)
		{
			if (a == null) throw new ArgumentNullException(what);
			if (a.Length < count) throw new ArgumentException(what + " holds " + a.Length + " values, " + count + " needed");
			return Take(a, 0, count);
		}
	}
}

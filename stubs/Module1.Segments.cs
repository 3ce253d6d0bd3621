// Stand-in for the native 3D engine and its binding (no drawing): segments, keys, contents searches and the open stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QUADATO.Harness.Interop
{
	public partial class Module1
	{
		#region Segments

		/// <summary>Finds or creates the segment and opens it; "" makes a new nameless segment.</summary>
		public static long HC_Open_Segment(CharPointer segment)
		{
			Seg s = FindOrCreate(Db.Str(segment));
			Db.Push(new Frame { Kind = FrameKind.Segment, Seg = s });
			return s.Key;
		}

		/// <summary>Finds or creates the segment without opening it.</summary>
		public static long HC_Create_Segment(CharPointer segment) { return FindOrCreate(Db.Str(segment)).Key; }

		private static Seg FindOrCreate(string path)
		{
			if (path != null && path.Trim().Length == 0) return Db.NewSeg(Db.Current, null);
			return Db.Resolve(path, true);
		}

		public static void HC_Open_Segment_By_Key(long key) { Db.Push(new Frame { Kind = FrameKind.Segment, Seg = Db.GetSeg(key) }); }

		public static void HC_Close_Segment() { Db.Pop(FrameKind.Segment, "Segment"); }

		/// <summary>
		/// Copies a segment with everything in it. When newOwner names an existing segment the copy goes
		/// under it with the source's name; otherwise newOwner is the copy's own path ("*" as its last part
		/// keeps the source's name).
		/// </summary>
		public static long HC_Copy_Segment(CharPointer oldSeg, CharPointer newOwner)
		{
			Seg src = Db.Existing(oldSeg);
			Seg owner;
			string name;
			Target(Db.Str(newOwner), src, true, out owner, out name);
			if (Db.IsInside(owner, src)) throw new InvalidOperationException("HC_Copy_Segment: a segment cannot be copied into itself");
			return Db.CopySeg(src, owner, name).Key;
		}

		/// <summary>Where a copy, move or rename puts a segment: an existing segment (copy only) takes it under
		/// its own name; otherwise the last part of the path is the new name ("*" keeps it) and the rest is the
		/// owner (the source's owner when there is no "/").</summary>
		private static void Target(string path, Seg src, bool existingIsOwner, out Seg owner, out string name)
		{
			if (path == null) throw new ArgumentNullException("path");
			string p = path.Trim();
			if (existingIsOwner)
			{
				Seg existing = p.EndsWith("*") ? null : Db.Resolve(p, false);
				if (existing != null) { owner = existing; name = src.Name; return; }
			}
			int slash = p.LastIndexOf('/');
			string last = slash < 0 ? p : p.Substring(slash + 1);
			if (slash < 0) owner = existingIsOwner ? Db.Current : src.Owner ?? Db.Root;
			else owner = Db.Resolve(slash == 0 ? "/" : p.Substring(0, slash), true);
			string n = last.Trim().Trim('\'', '"').ToLowerInvariant();
			name = n == "*" ? src.Name : n;
		}

		public static void HC_Delete_Segment(CharPointer segment)
		{
			foreach (Seg s in Db.ResolveMany(Db.Str(segment) ?? ".")) Db.Delete(s);
		}

		/// <summary>Deletes a segment or a geometry by key; an unknown key throws.</summary>
		public static void HC_Delete_By_Key(long key) { Db.Delete(Db.GetItem(key)); }

		public static void HC_Flush_Attributes(CharPointer segment)
		{
			foreach (Seg s in Db.ResolveMany(Db.Str(segment) ?? ".")) Db.ClearAttributes(s);
		}

		/// <summary>Deletes the contents the filter names (segments, geometry, includes...); with "everything" the attributes too.</summary>
		public static void HC_Flush_Contents(CharPointer segment, CharPointer filter)
		{
			string f = Db.Str(filter);
			foreach (Seg s in Db.ResolveMany(Db.Str(segment) ?? "."))
			{
				foreach (Item it in Db.Contents(s, f).ToList()) Db.Delete(it);
				if (f != null && f.Split(',').Any(w => Db.Lower(w) == "everything" || Db.Lower(w) == "attributes")) Db.ClearAttributes(s);
			}
		}

		public static void HC_Flush_Geometry(CharPointer segment)
		{
			foreach (Seg s in Db.ResolveMany(Db.Str(segment) ?? "."))
				foreach (Item it in Db.Contents(s, "geometry").ToList()) Db.Delete(it);
		}

		/// <summary>The same as HC_Rename_Segment.</summary>
		public static void HC_Move_Segment(CharPointer oldSeg, CharPointer newSeg) { HC_Rename_Segment(oldSeg, newSeg); }

		/// <summary>
		/// Renames and/or moves: the last part of the new path is the name ("*" keeps the source's), the rest
		/// the new owner (created if missing). A source ending in "/*" moves every child of it.
		/// </summary>
		public static void HC_Rename_Segment(CharPointer oldSeg, CharPointer newSeg)
		{
			string from = Db.Str(oldSeg), to = Db.Str(newSeg);
			List<Seg> sources = Db.ResolveMany(from);
			if (sources.Count == 0 && !(from ?? "").Trim().EndsWith("*")) throw new InvalidOperationException("no segment \"" + from + "\"");
			foreach (Seg s in sources)
			{
				Seg owner;
				string name;
				Target(to, s, false, out owner, out name);
				if (Db.IsInside(owner, s)) throw new InvalidOperationException("HC_Rename_Segment: a segment cannot move into itself");
				if (owner != s.Owner) Db.Attach(s, owner);
				s.Name = name;
			}
		}

		/// <summary>Moves a segment or geometry under the segment of the path (created if missing).</summary>
		public static void HC_Move_By_Key(long key, CharPointer newOwner) { MoveItem(Db.GetItem(key), Db.Resolve(Db.Str(newOwner), true)); }

		public static void HC_Move_Key_By_Key(long key, long newOwner) { MoveItem(Db.GetItem(key), Db.GetSeg(newOwner)); }

		private static void MoveItem(Item it, Seg owner)
		{
			if (it == Db.Root) throw new InvalidOperationException("the root cannot move");
			if (it is Seg && Db.IsInside(owner, (Seg)it)) throw new InvalidOperationException("a segment cannot move into itself");
			Db.Attach(it, owner);
		}

		/// <summary>Includes the segment of the key in the open segment; returns the include's key.</summary>
		public static long HC_Include_Segment_By_Key(long key) { return Db.Insert(new Geom { Type = "include", Target = Db.GetSeg(key).Key }).Key; }

		/// <summary>Applies the segment of the key as a style of the open segment; returns the style's key.</summary>
		public static long HC_Style_Segment_By_Key(long key) { return Db.Insert(new Geom { Type = "style", Target = Db.GetSeg(key).Key }).Key; }

		/// <summary>Puts a reference to the geometry into the target segment; returns the reference's key.</summary>
		public static long HC_Reference_Geometry_Key_By_Ke(long targetSegment, long geometry)
		{
			Seg target = Db.GetSeg(targetSegment);
			Geom g = Db.GetGeom(geometry);
			Geom r = new Geom { Type = "reference", Target = g.Key, Key = Db.NewKey(), Owner = target };
			Db.Items[r.Key] = r;
			target.Children.Add(r);
			return r.Key;
		}

		#endregion

		#region Keys

		/// <summary>The type of a key; "invalid" for an unknown or deleted key.</summary>
		public static void HC_Show_Key_Type(long key, out string type)
		{
			Item it = Db.Find(key);
			type = it == null ? "invalid" : it.Type;
		}

		public static void HC_Show_Segment(long key, out string pathname) { pathname = Db.PathOf(Db.GetSeg(key)); }

		/// <summary>The owner segment's key (-1 for the root); its path is written to owner when that is not null.</summary>
		public static unsafe long HC_Show_Owner_By_Key(long key, sbyte* owner)
		{
			Item it = Db.GetItem(key);
			if (owner != null)
			{
				byte[] bytes = Encoding.ASCII.GetBytes(it.Owner == null ? "" : Db.PathOf(it.Owner));
				for (int i = 0; i < bytes.Length; i++) owner[i] = (sbyte)bytes[i];
				owner[bytes.Length] = 0;
			}
			return it.Owner == null ? -1 : it.Owner.Key;
		}

		#endregion

		#region Contents searches

		/// <summary>
		/// Starts a (nested) search of the segment's contents, in insertion order. Inside an open LOD, "."
		/// lists that LOD's geometry. A segment ending in "/*" searches every child of it.
		/// </summary>
		public static void HC_Begin_Contents_Search(CharPointer segment, CharPointer filter)
		{
			string path = Db.Str(segment) ?? ".";
			string f = Db.Str(filter);
			List<Item> items = new List<Item>();
			List<Item> lod = Db.OpenLod;
			if (lod != null && path.Trim() == ".")
			{
				Func<string, bool> test = Db.Filter(f);
				items.AddRange(lod.Where(i => test(i.Type)));
			}
			else
				foreach (Seg s in Db.ResolveMany(path)) items.AddRange(Db.Contents(s, f));
			Db.Searches.Add(items.Select(i => new KeyValuePair<string, long>(i.Type, i.Key)).ToArray());
			Db.SearchPos.Add(0);
		}

		/// <summary>The next item of the innermost search; false at the end (type null, key -1). Deleted items are skipped.</summary>
		public static bool HC_Find_Contents(out string type, out long key)
		{
			type = null;
			key = -1;
			int n = Db.Searches.Count;
			if (n == 0) throw new InvalidOperationException("HC_Find_Contents: no search is active");
			KeyValuePair<string, long>[] found = Db.Searches[n - 1];
			while (Db.SearchPos[n - 1] < found.Length)
			{
				KeyValuePair<string, long> kv = found[Db.SearchPos[n - 1]++];
				if (Db.Find(kv.Value) == null) continue;
				type = kv.Key;
				key = kv.Value;
				return true;
			}
			return false;
		}

		public static void HC_End_Contents_Search()
		{
			int n = Db.Searches.Count;
			if (n == 0) throw new InvalidOperationException("HC_End_Contents_Search: no search is active");
			Db.Searches.RemoveAt(n - 1);
			Db.SearchPos.RemoveAt(n - 1);
		}

		#endregion

		#region System

		/// <summary>Empties the database and forgets the views; keys keep growing.</summary>
		public static void HC_Reset_System()
		{
			Db.Reset();
			Hits.Clear();
			SystemOptions.Clear();
			Native.ForgetViews();
		}

		/// <summary>System options are kept as a merged option string.</summary>
		public static void HC_Define_System_Options(CharPointer list)
		{
			string v = Db.Str(list);
			if (v == null) return;
			foreach (Opt o in ParseOptions(v))
			{
				int i = SystemOptions.FindIndex(x => x.Key == o.Key);
				if (i >= 0) SystemOptions[i] = o; else SystemOptions.Add(o);
			}
		}

		internal static readonly List<Opt> SystemOptions = new List<Opt>();

		#endregion

		#region Geometry, LOD and element opening

		public static void HC_Open_Geometry(long key) { Db.Push(new Frame { Kind = FrameKind.Geometry, Geom = Db.GetGeom(key) }); }

		public static void HC_Close_Geometry() { Db.Pop(FrameKind.Geometry, "Geometry"); }

		/// <summary>Opens a level of detail: of the open geometry (a shell or mesh) when one is open, else of the open segment.</summary>
		public static void HC_Open_LOD(int level)
		{
			if (level < 0) throw new ArgumentOutOfRangeException("level");
			Frame top = Db.Top;
			Item owner;
			SortedDictionary<int, List<Item>> lods;
			if (top != null && top.Kind == FrameKind.Geometry) { owner = top.Geom; lods = top.Geom.Lods; }
			else { Seg s = Db.Current; owner = s; lods = s.Lods; }
			List<Item> list;
			if (!lods.TryGetValue(level, out list)) lods[level] = list = new List<Item>();
			Db.Push(new Frame { Kind = FrameKind.Lod, Lod = list, LodOwner = owner, A = level });
		}

		public static void HC_Close_LOD()
		{
			Frame f = Db.Pop(FrameKind.Lod, "LOD");
			SortedDictionary<int, List<Item>> lods = f.LodOwner is Geom ? ((Geom)f.LodOwner).Lods : ((Seg)f.LodOwner).Lods;
			if (f.Lod.Count == 0) lods.Remove(f.A);
		}

		private static Geom ElementOwner(string what)
		{
			Frame top = Db.Top;
			if (top == null || top.Kind != FrameKind.Geometry) throw new InvalidOperationException("HC_Open_" + what + ": no geometry is open (HC_Open_Geometry first)");
			return top.Geom;
		}

		public static void HC_Open_Vertex(int offset)
		{
			Geom g = ElementOwner("Vertex");
			if (offset < 0 || offset >= PointCount(g)) throw new ArgumentOutOfRangeException("offset");
			Db.Push(new Frame { Kind = FrameKind.Vertex, Geom = g, A = offset });
		}

		public static void HC_Close_Vertex() { Db.Pop(FrameKind.Vertex, "Vertex"); }

		public static void HC_Open_Face(int id)
		{
			Geom g = ElementOwner("Face");
			if (id < 0 || id >= FaceCount(g)) throw new ArgumentOutOfRangeException("id");
			Db.Push(new Frame { Kind = FrameKind.Face, Geom = g, A = id });
		}

		public static void HC_Close_Face() { Db.Pop(FrameKind.Face, "Face"); }

		/// <summary>Opens the edge between two vertices (in either order).</summary>
		public static void HC_Open_Edge(int offset1, int offset2)
		{
			Geom g = ElementOwner("Edge");
			int n = PointCount(g);
			if (offset1 < 0 || offset1 >= n || offset2 < 0 || offset2 >= n) throw new ArgumentOutOfRangeException("offset1");
			Db.Push(new Frame { Kind = FrameKind.Edge, Geom = g, A = offset1, B = offset2 });
		}

		public static void HC_Close_Edge() { Db.Pop(FrameKind.Edge, "Edge"); }

		#endregion
	}
}

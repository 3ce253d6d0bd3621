// Stand-in for the native 3D engine and its binding (no drawing): computed answers (bounds, coordinates, selection, model info, tessellation, LOD, update counts).
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUADATO.Harness.Interop
{
	/*
	 * Coordinate systems of HC_Compute_Coordinates, for a segment S (net camera C of S, net modelling
	 * matrix M of S, net window N of S, pixel size PW x PH of the view above S, else 640 x 480):
	 *   "world"         the coordinates of geometry inserted in S: M maps them into the camera's space.
	 *   "viewpoint"     the camera's eye space with its origin at the target: x along the camera's right,
	 *                   y along its (orthogonalised) up, both divided by half the field width / height, so the
	 *                   field spans -1..1; z along the view direction (eye to target) divided by the eye
	 *                   distance, so the eye is at z = -1 and the target at 0.
	 *   "local window"  -1..1 over N. Orthographic (and stretched): x, y as in viewpoint; perspective: x and y
	 *                   divided by (1 + z), the depth from the eye relative to the target's. z = (1 + zv) / 2
	 *                   (eye 0, target 0.5).
	 *   "outer window"  -1..1 over the whole driver window (N is a part of it: nested windows compose); z kept.
	 *   "local pixels"  0..w-1 across N and 0..h-1 down it (y grows downward), w x h = N's share of PW x PH; z kept.
	 *   "outer pixels"  the same over the whole driver window.
	 * Every step is invertible, so world -> pixels -> world gives the point back.
	 */
	public partial class Module1
	{
		#region Bounds

		internal sealed class BBox
		{
			public float[] Min = { float.MaxValue, float.MaxValue, float.MaxValue };
			public float[] Max = { float.MinValue, float.MinValue, float.MinValue };
			public bool Empty = true;

			public void Add(float[] p)
			{
				for (int i = 0; i < 3; i++) { Min[i] = Math.Min(Min[i], p[i]); Max[i] = Math.Max(Max[i], p[i]); }
				Empty = false;
			}
		}

		private static float[] BoxCorners(float[] min, float[] max)
		{
			List<float> r = new List<float>();
			for (int i = 0; i < 8; i++) r.AddRange(new[] { (i & 1) == 0 ? min[0] : max[0], (i & 2) == 0 ? min[1] : max[1], (i & 4) == 0 ? min[2] : max[2] });
			return r.ToArray();
		}

		/// <summary>The corners of the box of a centre with a half-extent per axis.</summary>
		private static float[] Around(float[] c, float[] ext) { return BoxCorners(VM.Sub(c, ext), VM.Add(c, ext)); }

		/// <summary>Half-extent per axis of a disc of radius r with the unit normal n.</summary>
		private static float[] DiscExtent(float r, float[] n)
		{
			return new[] { r * (float)Math.Sqrt(Math.Max(0, 1 - n[0] * n[0])), r * (float)Math.Sqrt(Math.Max(0, 1 - n[1] * n[1])), r * (float)Math.Sqrt(Math.Max(0, 1 - n[2] * n[2])) };
		}

		/// <summary>Points along a circular arc from p1 through p2 to p3 (a full circle for "circle").</summary>
		internal static List<float[]> ArcPoints(Geom g, int segments)
		{
			float[] c, n;
			float r;
			List<float[]> pts = new List<float[]>();
			if (!Circle3(g.P, out c, out r, out n) && g.Type != "circle")
			{
				for (int i = 0; i < 3; i++) pts.Add(Db.Take(g.P, i * 3, 3));
				return pts;
			}
			float[] p1 = Db.Take(g.P, 0, 3);
			float[] u = VM.Norm(VM.Sub(p1, c));
			if (VM.Length(u) == 0) u = VM.Perpendicular(n);
			float[] v = VM.Cross(n, u);
			double sweep = 2 * Math.PI;
			bool closed = g.Type == "circle";
			if (!closed)
			{
				Func<float[], double> angle = p => { double a = Math.Atan2(VM.Dot(VM.Sub(p, c), v), VM.Dot(VM.Sub(p, c), u)); return a < 0 ? a + 2 * Math.PI : a; };
				double a2 = angle(Db.Take(g.P, 3, 3)), a3 = angle(Db.Take(g.P, 6, 3));
				sweep = a2 <= a3 ? a3 : a3 - 2 * Math.PI;
			}
			int count = closed ? segments : segments + 1;
			for (int i = 0; i < count; i++)
			{
				double t = sweep * i / segments;
				pts.Add(VM.Add(c, VM.Add(VM.Scale(u, r * Math.Cos(t)), VM.Scale(v, r * Math.Sin(t)))));
			}
			return pts;
		}

		/// <summary>Points along an ellipse (whole) or elliptical arc (Start..End as fractions of the turn).</summary>
		internal static List<float[]> EllipsePoints(Geom g, int segments)
		{
			float[] c = Db.Take(g.P, 0, 3), a = VM.Sub(Db.Take(g.P, 3, 3), c), b = VM.Sub(Db.Take(g.P, 6, 3), c);
			bool closed = g.Type == "ellipse";
			double s = closed ? 0 : g.Start, e = closed ? 1 : g.End;
			if (!closed && e < s) e += 1;
			List<float[]> pts = new List<float[]>();
			int count = closed ? segments : segments + 1;
			for (int i = 0; i < count; i++)
			{
				double t = 2 * Math.PI * (s + (e - s) * i / segments);
				pts.Add(VM.Add(c, VM.Add(VM.Scale(a, Math.Cos(t)), VM.Scale(b, Math.Sin(t)))));
			}
			return pts;
		}

		/// <summary>Points whose hull holds the geometry (its box corners for curved shapes); null for what has no extent (lights, cutting planes...).</summary>
		internal static float[] ExtentPoints(Geom g)
		{
			switch (g.Type)
			{
				case "line": case "marker": case "polyline": case "polygon": case "shell": case "mesh": case "text":
				case "image": case "nurbs curve": case "nurbs surface":
					return g.P;
				case "circle":
				{
					float[] c, n; float r;
					Circle3(g.P, out c, out r, out n);
					return Around(c, DiscExtent(r, n));
				}
				case "circular arc": case "circular chord":
					return ArcPoints(g, 64).SelectMany(p => p).ToArray();
				case "circular wedge":
				{
					float[] c, n; float r;
					Circle3(g.P, out c, out r, out n);
					return ArcPoints(g, 64).SelectMany(p => p).Concat(c).ToArray();
				}
				case "ellipse":
				{
					float[] c = Db.Take(g.P, 0, 3), a = VM.Sub(Db.Take(g.P, 3, 3), c), b = VM.Sub(Db.Take(g.P, 6, 3), c);
					return Around(c, new[] { (float)Math.Sqrt(a[0] * a[0] + b[0] * b[0]), (float)Math.Sqrt(a[1] * a[1] + b[1] * b[1]), (float)Math.Sqrt(a[2] * a[2] + b[2] * b[2]) });
				}
				case "elliptical arc":
					return EllipsePoints(g, 64).SelectMany(p => p).ToArray();
				case "cylinder":
				{
					float[] p1 = Db.Take(g.P, 0, 3), p2 = Db.Take(g.P, 3, 3);
					float[] ext = DiscExtent(g.R, VM.Norm(VM.Sub(p2, p1)));
					return Around(p1, ext).Concat(Around(p2, ext)).ToArray();
				}
				case "polycylinder":
				{
					List<float> r = new List<float>();
					for (int i = 0; i < PointCount(g); i++)
					{
						float rad = g.Q[Math.Min(i, g.Q.Length - 1)];
						r.AddRange(Around(PointAt(g, i), new[] { rad, rad, rad }));
					}
					return r.ToArray();
				}
				case "sphere":
					return Around(g.P, new[] { g.R, g.R, g.R });
				case "grid":
				{
					float[] o = g.P, v1 = VM.Sub(Db.Take(g.Q, 0, 3), o), v2 = VM.Sub(Db.Take(g.Q, 3, 3), o);
					float n1 = Math.Max(1, Math.Abs(g.N1)), n2 = Math.Max(1, Math.Abs(g.N2));
					float[] a = VM.Scale(v1, n1), b = VM.Scale(v2, n2);
					return o.Concat(VM.Add(o, a)).Concat(VM.Add(o, b)).Concat(VM.Add(VM.Add(o, a), b)).ToArray();
				}
				default:
					return null;
			}
		}

		/// <summary>Calls visit for every geometry under s with the matrix that maps it into s's parent space
		/// (m); includes are followed, references visit their geometry.</summary>
		internal static void Walk(Seg s, float[] m, Action<Geom, float[], Seg> visit, int depth = 0)
		{
			if (depth > 64) return;
			foreach (Item it in s.Children.ToList())
			{
				Seg child = it as Seg;
				if (child != null) { Walk(child, child.Matrix == null ? m : VM.Mul(child.Matrix, m), visit, depth + 1); continue; }
				Geom g = (Geom)it;
				if (g.Type == "include")
				{
					Seg t = Db.Find(g.Target) as Seg;
					if (t != null) Walk(t, t.Matrix == null ? m : VM.Mul(t.Matrix, m), visit, depth + 1);
				}
				else if (g.Type == "reference")
				{
					Geom t = Db.Find(g.Target) as Geom;
					if (t != null) visit(t, m, s);
				}
				else if (g.Type != "style")
					visit(g, m, s);
			}
		}

		internal static BBox Bounds(Seg s, float[] m)
		{
			BBox b = new BBox();
			Walk(s, m, (g, mm, owner) =>
			{
				float[] pts = ExtentPoints(g);
				if (pts == null) return;
				for (int i = 0; i + 2 < pts.Length; i += 3) b.Add(VM.Point(Db.Take(pts, i, 3), mm));
			});
			return b;
		}

		/// <summary>The box of the geometry in the segment and below it (child matrices applied, its own not); false when empty.</summary>
		public static bool HC_Compute_Circumcuboid(CharPointer segment, float[] min, float[] max)
		{
			BBox b = Bounds(Db.Existing(segment), VM.Identity());
			if (b.Empty) return false;
			Array.Copy(b.Min, min, 3);
			Array.Copy(b.Max, max, 3);
			return true;
		}

		/// <summary>The sphere around that box.</summary>
		public static bool HC_Compute_Circumsphere(CharPointer segment, float[] center, out float radius)
		{
			radius = 0;
			BBox b = Bounds(Db.Existing(segment), VM.Identity());
			if (b.Empty) return false;
			float[] c = VM.Scale(VM.Add(b.Min, b.Max), 0.5);
			Array.Copy(c, center, 3);
			radius = VM.Length(VM.Sub(b.Max, c));
			return true;
		}

		#endregion

		#region Coordinates

		/// <summary>The net window of a segment in outer-window units: each window is a part of its owner's.</summary>
		internal static float[] NetWindow(Seg s)
		{
			List<Seg> chain = new List<Seg>();
			for (Seg c = s; c != null; c = c.Owner) chain.Insert(0, c);
			float[] rect = { -1, 1, -1, 1 };
			foreach (Seg c in chain)
			{
				if (c.Window == null) continue;
				float[] w = c.Window;
				float l = rect[0] + (w[0] + 1) / 2 * (rect[1] - rect[0]), r = rect[0] + (w[1] + 1) / 2 * (rect[1] - rect[0]);
				float b = rect[2] + (w[2] + 1) / 2 * (rect[3] - rect[2]), t = rect[2] + (w[3] + 1) / 2 * (rect[3] - rect[2]);
				rect = new[] { l, r, b, t };
			}
			return rect;
		}

		/// <summary>Everything a coordinate conversion needs for one segment.</summary>
		internal sealed class Space
		{
			public float[] M, Inv, Right, Up, Fwd, Tgt, Win;
			public float HalfW, HalfH, Dist, PW, PH;
			public bool Perspective;

			public Space(Seg s, float[] m)
			{
				Camera c = NetCamera(s);
				M = m;
				Inv = VM.Inverse(m) ?? VM.Identity();
				CameraFrame(c, out Right, out Up, out Fwd);
				Tgt = c.Tgt;
				HalfW = c.W / 2;
				HalfH = c.H / 2;
				Dist = Math.Max(VM.Length(VM.Sub(c.Tgt, c.Pos)), 1e-6f);
				Perspective = c.Proj.StartsWith("perspective");
				Win = NetWindow(s);
				int w, h;
				Native.PixelSize(s, out w, out h);
				PW = w;
				PH = h;
			}

			public float LocalW { get { return PW * (Win[1] - Win[0]) / 2; } }
			public float LocalH { get { return PH * (Win[3] - Win[2]) / 2; } }

			public float[] WorldToView(float[] p)
			{
				float[] d = VM.Sub(VM.Point(p, M), Tgt);
				return new[] { VM.Dot(d, Right) / HalfW, VM.Dot(d, Up) / HalfH, VM.Dot(d, Fwd) / Dist };
			}

			public float[] ViewToWorld(float[] v)
			{
				float[] d = VM.Add(VM.Add(VM.Scale(Right, v[0] * HalfW), VM.Scale(Up, v[1] * HalfH)), VM.Scale(Fwd, v[2] * Dist));
				return VM.Point(VM.Add(Tgt, d), Inv);
			}

			private static float Depth(float zv) { float d = 1 + zv; return Math.Abs(d) < 1e-6f ? (d < 0 ? -1e-6f : 1e-6f) : d; }

			public float[] ViewToLocal(float[] v)
			{
				float s = Perspective ? 1 / Depth(v[2]) : 1;
				return new[] { v[0] * s, v[1] * s, (v[2] + 1) / 2 };
			}

			public float[] LocalToView(float[] w)
			{
				float zv = 2 * w[2] - 1;
				float s = Perspective ? Depth(zv) : 1;
				return new[] { w[0] * s, w[1] * s, zv };
			}

			public float[] LocalToOuter(float[] w)
			{
				return new[] { Win[0] + (w[0] + 1) / 2 * (Win[1] - Win[0]), Win[2] + (w[1] + 1) / 2 * (Win[3] - Win[2]), w[2] };
			}

			public float[] OuterToLocal(float[] o)
			{
				return new[] { (o[0] - Win[0]) / (Win[1] - Win[0]) * 2 - 1, (o[1] - Win[2]) / (Win[3] - Win[2]) * 2 - 1, o[2] };
			}

			public static float[] ToPixels(float[] w, float width, float height)
			{
				return new[] { (w[0] + 1) / 2 * (width - 1), (1 - w[1]) / 2 * (height - 1), w[2] };
			}

			public static float[] FromPixels(float[] p, float width, float height)
			{
				return new[] { width > 1 ? p[0] / (width - 1) * 2 - 1 : 0, height > 1 ? 1 - p[1] / (height - 1) * 2 : 0, p[2] };
			}

			/// <summary>Any system to local window; null for an unknown system.</summary>
			public float[] ToLocal(string sys, float[] p)
			{
				switch (sys)
				{
					case "world": case "object": return ViewToLocal(WorldToView(p));
					case "viewpoint": return ViewToLocal(p);
					case "local window": return p;
					case "outer window": return OuterToLocal(p);
					case "local pixels": case "pixels": return FromPixels(p, LocalW, LocalH);
					case "outer pixels": return OuterToLocal(FromPixels(p, PW, PH));
					default: return null;
				}
			}

			public float[] FromLocal(string sys, float[] w)
			{
				switch (sys)
				{
					case "world": case "object": return ViewToWorld(LocalToView(w));
					case "viewpoint": return LocalToView(w);
					case "local window": return w;
					case "outer window": return LocalToOuter(w);
					case "local pixels": case "pixels": return ToPixels(w, LocalW, LocalH);
					case "outer pixels": return ToPixels(LocalToOuter(w), PW, PH);
					default: return null;
				}
			}
		}

		/// <summary>Converts a point between "world", "viewpoint", "local window", "outer window", "local pixels" (and "outer pixels"); false for an unknown system.</summary>
		public static bool HC_Compute_Coordinates(CharPointer segment, CharPointer inSystem, float[] inPosition, CharPointer outSystem, float[] outPosition)
		{
			Seg s = Db.Existing(segment);
			Space sp = new Space(s, NetMatrix(s));
			float[] local = sp.ToLocal(Db.Lower(Db.Str(inSystem)) ?? "", Db.Need(inPosition, 3, "inPosition"));
			if (local == null) return false;
			float[] r = sp.FromLocal(Db.Lower(Db.Str(outSystem)) ?? "", local);
			if (r == null) return false;
			Array.Copy(r, outPosition, 3);
			return true;
		}

		#endregion

		#region Selection

		private sealed class Hit
		{
			public long Owner;
			public float Distance;
		}

		private static readonly List<Hit> Hits = new List<Hit>();

		private static bool Invisible(Seg s) { return string.Equals(NetAttr(s, "visibility", ""), "off", StringComparison.OrdinalIgnoreCase); }

		/// <summary>
		/// Picks at (x, y) in the start segment's local window: every geometry below it whose projected box
		/// (a margin of two pixels) holds the point, nearest first; returns the count.
		/// </summary>
		public static int HC_Compute_Selection(CharPointer startSegment, float x, float y)
		{
			Seg start = Db.Existing(startSegment);
			Hits.Clear();
			float[] net = NetMatrix(start);
			Space sp = new Space(start, VM.Identity());
			float mx = 4 / Math.Max(sp.LocalW, 1), my = 4 / Math.Max(sp.LocalH, 1);
			Walk(start, net, (g, m, owner) =>
			{
				float[] pts = ExtentPoints(g);
				if (pts == null || pts.Length < 3 || Invisible(owner)) return;
				float x0 = float.MaxValue, x1 = float.MinValue, y0 = float.MaxValue, y1 = float.MinValue, z0 = float.MaxValue;
				for (int i = 0; i + 2 < pts.Length; i += 3)
				{
					float[] w = sp.ViewToLocal(sp.WorldToView(VM.Point(Db.Take(pts, i, 3), m)));
					x0 = Math.Min(x0, w[0]); x1 = Math.Max(x1, w[0]);
					y0 = Math.Min(y0, w[1]); y1 = Math.Max(y1, w[1]);
					z0 = Math.Min(z0, w[2]);
				}
				if (x >= x0 - mx && x <= x1 + mx && y >= y0 - my && y <= y1 + my)
					Hits.Add(new Hit { Owner = g.Owner == null ? -1 : g.Owner.Key, Distance = z0 });
			});
			Hits.Sort((a, b) => a.Distance.CompareTo(b.Distance));
			return Hits.Count;
		}

		private static Hit HitAt(int index)
		{
			if (index < 0 || index >= Hits.Count) throw new ArgumentOutOfRangeException("index");
			return Hits[index];
		}

		public static void HC_Show_Selection_Owner(int index, out long segmentKey) { segmentKey = HitAt(index).Owner; }

		#endregion

		#region Model info

		/// <summary>Counts over the segment and everything below it (the segment itself counts as one of the segments).</summary>
		public static unsafe void HC_Compute_Model_Info(CharPointer segment, HModelInfo* info)
		{
			if (info == null) throw new ArgumentNullException("info");
			HModelInfo r = new HModelInfo();
			foreach (Item it in Db.Subtree(Db.Existing(segment)))
			{
				Geom g = it as Geom;
				if (g != null && g.LodOf != null) continue;
				if (g == null)
				{
					r.segments++;
					if (((Seg)it).Matrix != null) r.matrices++;
					continue;
				}
				switch (g.Type)
				{
					case "circle": r.circles++; break;
					case "circular arc": r.circular_arcs++; break;
					case "circular chord": r.circular_chords++; break;
					case "circular wedge": r.circular_wedges++; break;
					case "cutting plane": r.cutting_planes++; break;
					case "cylinder": r.cylinders++; break;
					case "distant light": r.distant_lights++; break;
					case "ellipse": r.ellipses++; break;
					case "elliptical arc": r.elliptical_arcs++; break;
					case "grid": r.grids++; break;
					case "image": r.images++; break;
					case "line": r.lines++; break;
					case "local light": r.local_lights++; break;
					case "marker": r.markers++; break;
					case "polycylinder": r.polycylinders++; break;
					case "polygon": r.polygons++; r.faces++; r.vertices += PointCount(g); r.triangles += Math.Max(0, PointCount(g) - 2); break;
					case "polyline": r.polylines++; break;
					case "sphere": r.spheres++; break;
					case "spot light": r.spot_lights++; break;
					case "string cursor": r.string_cursors++; break;
					case "reference": case "include": r.references++; break;
					case "text": r.texts++; break;
					case "style": break;
					case "shell":
					case "mesh":
					{
						if (g.Type == "shell") r.shells++; else { r.meshes++; r.tristrips += Math.Max(0, g.N1 - 1); }
						List<int[]> faces = Faces(g);
						r.faces += faces.Count;
						r.vertices += PointCount(g);
						r.triangles += faces.Sum(f => Math.Max(0, f.Length - 2));
						break;
					}
					default: r.unknown++; break;
				}
			}
			*info = r;
		}

		#endregion

		#region Tessellation and LOD

		private const int Sides = 24;

		/// <summary>Adds a ring of points around an axis and returns the index of its first point.</summary>
		private static int Ring(List<float> pts, float[] center, float[] axis, float radius, int sides)
		{
			float[] n = VM.Norm(axis);
			if (VM.Length(n) == 0) n = new float[] { 0, 0, 1 };
			float[] u = VM.Perpendicular(n), v = VM.Cross(n, u);
			int first = pts.Count / 3;
			for (int i = 0; i < sides; i++)
			{
				double t = 2 * Math.PI * i / sides;
				pts.AddRange(VM.Add(center, VM.Add(VM.Scale(u, radius * Math.Cos(t)), VM.Scale(v, radius * Math.Sin(t)))));
			}
			return first;
		}

		private static void Tube(List<float> pts, List<int> faces, float[] a, float[] b, float ra, float rb, bool capA, bool capB)
		{
			float[] axis = VM.Sub(b, a);
			int r0 = Ring(pts, a, axis, ra, Sides), r1 = Ring(pts, b, axis, rb, Sides);
			for (int i = 0; i < Sides; i++)
			{
				int j = (i + 1) % Sides;
				faces.AddRange(new[] { 4, r0 + i, r0 + j, r1 + j, r1 + i });
			}
			if (capA) { faces.Add(Sides); for (int i = Sides - 1; i >= 0; i--) faces.Add(r0 + i); }
			if (capB) { faces.Add(Sides); for (int i = 0; i < Sides; i++) faces.Add(r1 + i); }
		}

		private static void Polygon(List<float> pts, List<int> faces, List<float[]> outline)
		{
			int first = pts.Count / 3;
			foreach (float[] p in outline) pts.AddRange(p);
			faces.Add(outline.Count);
			for (int i = 0; i < outline.Count; i++) faces.Add(first + i);
		}

		private static void Grid(List<float> pts, List<int> faces, Func<int, int, float[]> at, int rows, int cols)
		{
			int first = pts.Count / 3;
			for (int i = 0; i < rows; i++) for (int j = 0; j < cols; j++) pts.AddRange(at(i, j));
			for (int i = 0; i + 1 < rows; i++)
				for (int j = 0; j + 1 < cols; j++)
				{
					int a = first + i * cols + j;
					faces.AddRange(new[] { 4, a, a + cols, a + cols + 1, a + 1 });
				}
		}

		/// <summary>The points and face list of a shell that covers the geometry; throws for what has no surface (lines, markers, text, lights...).</summary>
		internal static void Tessellate(Geom g, out float[] points, out int[] flist)
		{
			List<float> pts = new List<float>();
			List<int> faces = new List<int>();
			switch (g.Type)
			{
				case "shell":
					pts.AddRange(g.P);
					faces.AddRange(g.F);
					break;
				case "mesh":
					pts.AddRange(g.P);
					foreach (int[] f in Faces(g)) { faces.Add(f.Length); faces.AddRange(f); }
					break;
				case "polygon":
					Polygon(pts, faces, Enumerable.Range(0, PointCount(g)).Select(i => PointAt(g, i)).ToList());
					break;
				case "circle": case "circular arc": case "circular chord":
					Polygon(pts, faces, ArcPoints(g, 32));
					break;
				case "circular wedge":
				{
					float[] c, n; float r;
					Circle3(g.P, out c, out r, out n);
					List<float[]> outline = ArcPoints(g, 32);
					outline.Insert(0, c);
					Polygon(pts, faces, outline);
					break;
				}
				case "ellipse":
					Polygon(pts, faces, EllipsePoints(g, 32));
					break;
				case "elliptical arc":
				{
					List<float[]> outline = EllipsePoints(g, 32);
					outline.Insert(0, Db.Take(g.P, 0, 3));
					Polygon(pts, faces, outline);
					break;
				}
				case "cylinder":
				{
					string cap = g.S ?? "both";
					Tube(pts, faces, Db.Take(g.P, 0, 3), Db.Take(g.P, 3, 3), g.R, g.R, cap == "both" || cap == "first", cap == "both" || cap == "second");
					break;
				}
				case "polycylinder":
				{
					string cap = g.S ?? "both";
					int n = PointCount(g);
					for (int i = 0; i + 1 < n; i++)
						Tube(pts, faces, PointAt(g, i), PointAt(g, i + 1), g.Q[Math.Min(i, g.Q.Length - 1)], g.Q[Math.Min(i + 1, g.Q.Length - 1)],
							i == 0 && (cap == "both" || cap == "first"), i + 2 == n && (cap == "both" || cap == "second"));
					break;
				}
				case "sphere":
				{
					float[] axis = VM.Norm(Db.Take(g.Q, 0, 3)), ortho = VM.Norm(Db.Take(g.Q, 3, 3));
					if (VM.Length(axis) == 0) axis = new float[] { 0, 1, 0 };
					if (Math.Abs(VM.Dot(axis, ortho)) > 0.99f || VM.Length(ortho) == 0) ortho = VM.Perpendicular(axis);
					float[] side = VM.Norm(VM.Cross(axis, ortho));
					ortho = VM.Cross(side, axis);
					const int stacks = 12;
					Grid(pts, faces, (i, j) =>
					{
						double lat = Math.PI * i / stacks, lon = 2 * Math.PI * j / Sides;
						float[] d = VM.Add(VM.Scale(axis, Math.Cos(lat)), VM.Add(VM.Scale(ortho, Math.Sin(lat) * Math.Cos(lon)), VM.Scale(side, Math.Sin(lat) * Math.Sin(lon))));
						return VM.Add(g.P, VM.Scale(d, g.R));
					}, stacks + 1, Sides + 1);
					break;
				}
				case "grid":
				{
					float[] o = g.P, v1 = VM.Sub(Db.Take(g.Q, 0, 3), o), v2 = VM.Sub(Db.Take(g.Q, 3, 3), o);
					Grid(pts, faces, (i, j) => VM.Add(o, VM.Add(VM.Scale(v1, i), VM.Scale(v2, j))), Math.Max(1, Math.Abs(g.N1)) + 1, Math.Max(1, Math.Abs(g.N2)) + 1);
					break;
				}
				case "nurbs surface":
					Grid(pts, faces, (i, j) => PointAt(g, j * g.N1 + i), g.N1, g.N2);
					break;
				default:
					throw new InvalidOperationException("a " + g.Type + " has no surface to make a shell of");
			}
			points = pts.ToArray();
			flist = faces.ToArray();
		}

		/// <summary>Tessellates the geometry into a new shell in the open segment; returns the shell's key.</summary>
		public static long HC_Generate_Shell_From_Geometry(long geom, CharPointer options)
		{
			float[] p;
			int[] f;
			Tessellate(Db.GetGeom(geom), out p, out f);
			return Db.Insert(new Geom { Type = "shell", P = p, F = f }).Key;
		}

		/// <summary>A shell with about ratio of the faces of g (every k-th face), keeping only the points they use.</summary>
		internal static Geom Reduce(Geom g, double ratio)
		{
			List<int[]> faces = Faces(g);
			int keep = Math.Max(1, (int)Math.Round(faces.Count * ratio));
			Dictionary<int, int> map = new Dictionary<int, int>();
			List<float> pts = new List<float>();
			List<int> flist = new List<int>();
			for (int i = 0; i < keep && faces.Count > 0; i++)
			{
				int[] f = faces[(int)((long)i * faces.Count / keep)];
				flist.Add(f.Length);
				foreach (int v in f)
				{
					int n;
					if (!map.TryGetValue(v, out n)) { n = map.Count; map[v] = n; pts.AddRange(PointAt(g, v)); }
					flist.Add(n);
				}
			}
			return new Geom { Type = "shell", P = pts.ToArray(), F = flist.ToArray() };
		}

		/// <summary>For every shell of the open segment, LOD levels 1..levels, each a shell with about ratio^level of the faces.</summary>
		public static void HC_Generate_LOD(bool a, bool b, bool c, int levels, float ratio)
		{
			if (levels < 0) throw new ArgumentOutOfRangeException("levels");
			if (!(ratio > 0 && ratio <= 1)) throw new ArgumentOutOfRangeException("ratio");
			foreach (Geom shell in Db.Current.Children.OfType<Geom>().Where(g => g.Type == "shell").ToList())
			{
				for (int level = 1; level <= levels; level++)
				{
					List<Item> old;
					if (shell.Lods.TryGetValue(level, out old)) foreach (Item it in old.ToList()) Db.Delete(it);
					Geom r = Reduce(shell, Math.Pow(ratio, level));
					r.Key = Db.NewKey();
					r.Owner = shell.Owner;
					r.LodOf = shell;
					Db.Items[r.Key] = r;
					shell.Lods[level] = new List<Item> { r };
				}
			}
		}

		/// <summary>The highest LOD level that holds geometry (of a geometry, or of a segment); 0 when none.</summary>
		public static void HC_Show_Geometry_LOD_Count(long key, out int levels)
		{
			Item it = Db.GetItem(key);
			SortedDictionary<int, List<Item>> lods = it is Geom ? ((Geom)it).Lods : ((Seg)it).Lods;
			levels = lods.Where(kv => kv.Value.Count > 0).Select(kv => kv.Key).DefaultIfEmpty(0).Max();
		}

		#endregion

		#region Updates

		private static int _updates;

		/// <summary>Drawing is not done: an update is only counted.</summary>
		public static void HC_Update_One_Display(CharPointer segment)
		{
			Db.Existing(segment);
			_updates++;
		}

		public static int HC_Show_Update_Count() { return _updates; }

		#endregion
	}
}

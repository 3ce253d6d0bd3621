// Stand-in for the native 3D engine and its binding (no drawing): geometry insert, show and edit, shell and mesh attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using StbImageSharp;

namespace QUADATO.Harness.Interop
{
	/*
	 * How each type uses the fields of a geometry item:
	 *   line P[6]; marker, local light, text P[3] (+ text S); distant light P = direction;
	 *   polyline, polygon P[3n]; circle, circular arc/chord/wedge P[9] = three points on the circle;
	 *   ellipse P[9] = center, major, minor; elliptical arc the same + Start, End (0..1);
	 *   cylinder P[6], R, S = cap; polycylinder P[3n], Q = radii, S = capping; sphere P = center, R, Q = axis + ortho;
	 *   shell P, F (face list); mesh N1 rows, N2 columns, P; grid S = type, P = origin, Q = ref1 + ref2, N1, N2;
	 *   image P, S = format, Name, N1 width, N2 height, Data (RGBA); string cursor Target = text, N1 row, N2 column;
	 *   nurbs curve Deg, P, Q = weights, K1 = knots, Start, End; nurbs surface Deg, Deg2, N1, N2, P, Q, K1, K2;
	 *   cutting plane Q[4]; cutting section Q[4n]; spot light P = position, Q = target, S = options;
	 *   include, style, reference Target = the key they point at.
	 */
	public partial class Module1
	{
		#region Helpers

		private static long Add(Geom g) { return Db.Insert(g).Key; }

		private static float[] Pts(int count, float[] points, string what)
		{
			if (count < 0) throw new ArgumentOutOfRangeException("count");
			return Db.Need(points, count * 3, what);
		}

		private static float[] Join(params float[][] parts) { return parts.SelectMany(p => p).ToArray(); }

		internal static int PointCount(Geom g)
		{
			if (g.Type == "mesh") return g.N1 * g.N2;
			return g.P == null ? 0 : g.P.Length / 3;
		}

		/// <summary>The faces of a shell (holes, given with a negative count, are skipped) or the triangles of a mesh.</summary>
		internal static List<int[]> Faces(Geom g)
		{
			List<int[]> r = new List<int[]>();
			if (g.Type == "shell" && g.F != null)
			{
				int i = 0;
				while (i < g.F.Length)
				{
					int n = g.F[i];
					int m = Math.Abs(n);
					if (i + 1 + m > g.F.Length) break;
					if (n > 0) r.Add(g.F.Skip(i + 1).Take(m).ToArray());
					i += 1 + m;
				}
			}
			else if (g.Type == "mesh")
			{
				for (int row = 0; row + 1 < g.N1; row++)
					for (int col = 0; col + 1 < g.N2; col++)
					{
						int a = row * g.N2 + col, b = a + 1, c = a + g.N2, d = c + 1;
						r.Add(new[] { a, c, d });
						r.Add(new[] { a, d, b });
					}
			}
			return r;
		}

		internal static int FaceCount(Geom g) { return Faces(g).Count; }

		internal static float[] PointAt(Geom g, int i) { return Db.Take(g.P, i * 3, 3); }

		/// <summary>A face's normal by Newell's method.</summary>
		internal static float[] FaceNormal(Geom g, int[] face)
		{
			float[] n = new float[3];
			for (int i = 0; i < face.Length; i++)
			{
				float[] a = PointAt(g, face[i]), b = PointAt(g, face[(i + 1) % face.Length]);
				n[0] += (a[1] - b[1]) * (a[2] + b[2]);
				n[1] += (a[2] - b[2]) * (a[0] + b[0]);
				n[2] += (a[0] - b[0]) * (a[1] + b[1]);
			}
			return VM.Norm(n);
		}

		/// <summary>Circle through three points: centre, radius and unit normal; false when they are on one line.</summary>
		internal static bool Circle3(float[] p, out float[] center, out float radius, out float[] normal)
		{
			float[] a = Db.Take(p, 0, 3), b = Db.Take(p, 3, 3), c = Db.Take(p, 6, 3);
			float[] ab = VM.Sub(b, a), ac = VM.Sub(c, a);
			float[] n = VM.Cross(ab, ac);
			float nn = VM.Dot(n, n);
			if (nn < 1e-20f)
			{
				center = VM.Scale(VM.Add(VM.Add(a, b), c), 1.0 / 3);
				radius = Math.Max(VM.Length(VM.Sub(a, center)), Math.Max(VM.Length(VM.Sub(b, center)), VM.Length(VM.Sub(c, center))));
				normal = new float[] { 0, 0, 1 };
				return false;
			}
			float[] t = VM.Add(VM.Scale(VM.Cross(n, ab), VM.Dot(ac, ac)), VM.Scale(VM.Cross(ac, n), VM.Dot(ab, ab)));
			center = VM.Add(a, VM.Scale(t, 1.0 / (2 * nn)));
			radius = VM.Length(VM.Sub(a, center));
			normal = VM.Norm(n);
			return true;
		}

		/// <summary>Three points on a circle given by centre, radius and normal.</summary>
		internal static float[] CirclePoints(float[] center, float radius, float[] normal)
		{
			float[] n = VM.Norm(normal);
			if (VM.Length(n) == 0) n = new float[] { 0, 0, 1 };
			float[] u = VM.Perpendicular(n), v = VM.Cross(n, u);
			return Join(VM.Add(center, VM.Scale(u, radius)), VM.Add(center, VM.Scale(v, radius)), VM.Add(center, VM.Scale(u, -radius)));
		}

		private static string Cap(string cap) { return cap == null ? "both" : cap.Trim().ToLowerInvariant(); }

		#endregion

		#region Inserts

		public static long HC_Insert_Line(float xa, float ya, float za, float xb, float yb, float zb) { return Add(new Geom { Type = "line", P = new[] { xa, ya, za, xb, yb, zb } }); }
		public static long HC_Insert_Marker(float x, float y, float z) { return Add(new Geom { Type = "marker", P = new[] { x, y, z } }); }
		public static long HC_Insert_Polyline(int count, float[] points) { return Add(new Geom { Type = "polyline", P = Pts(count, points, "points") }); }
		public static long HC_Insert_Polygon(int count, float[] points) { return Add(new Geom { Type = "polygon", P = Pts(count, points, "points") }); }
		public static long HC_Insert_Circle(float[] p1, float[] p2, float[] p3) { return Add(new Geom { Type = "circle", P = Three(p1, p2, p3) }); }

		public static long HC_Insert_Circle_By_Radius(float[] center, float radius, float[] normal)
		{
			return Add(new Geom { Type = "circle", P = CirclePoints(Db.Need(center, 3, "center"), radius, normal == null ? new float[] { 0, 0, 1 } : Db.Need(normal, 3, "normal")) });
		}

		private static float[] Three(float[] p1, float[] p2, float[] p3) { return Join(Db.Need(p1, 3, "p1"), Db.Need(p2, 3, "p2"), Db.Need(p3, 3, "p3")); }

		public static long HC_Insert_Circular_Arc(float[] p1, float[] p2, float[] p3) { return Add(new Geom { Type = "circular arc", P = Three(p1, p2, p3) }); }
		public static long HC_Insert_Circular_Chord(float[] p1, float[] p2, float[] p3) { return Add(new Geom { Type = "circular chord", P = Three(p1, p2, p3) }); }
		public static long HC_Insert_Circular_Wedge(float[] p1, float[] p2, float[] p3) { return Add(new Geom { Type = "circular wedge", P = Three(p1, p2, p3) }); }
		public static long HC_Insert_Ellipse(float[] center, float[] major, float[] minor) { return Add(new Geom { Type = "ellipse", P = Three(center, major, minor) }); }

		public static long HC_Insert_Elliptical_Arc(float[] center, float[] major, float[] minor, float start, float end)
		{
			return Add(new Geom { Type = "elliptical arc", P = Three(center, major, minor), Start = start, End = end });
		}

		public static long HC_Insert_Cylinder(float[] p1, float[] p2, float radius, CharPointer cap)
		{
			return Add(new Geom { Type = "cylinder", P = Join(Db.Need(p1, 3, "p1"), Db.Need(p2, 3, "p2")), R = radius, S = Cap(Db.Str(cap)) });
		}

		/// <summary>Radii: one per point, or fewer (the last repeats; one radius for all).</summary>
		public static long HC_Insert_PolyCylinder(int pcount, float[] points, int rcount, float[] radii, CharPointer capping)
		{
			if (rcount < 1) throw new ArgumentOutOfRangeException("rcount");
			return Add(new Geom { Type = "polycylinder", P = Pts(pcount, points, "points"), Q = Db.Need(radii, rcount, "radii"), S = Cap(Db.Str(capping)) });
		}

		/// <summary>A null axis is (0,1,0), a null ortho (1,0,0).</summary>
		public static long HC_Insert_Sphere(float[] center, float radius, float[] axis, float[] ortho)
		{
			float[] a = axis == null ? new float[] { 0, 1, 0 } : Db.Need(axis, 3, "axis");
			float[] o = ortho == null ? new float[] { 1, 0, 0 } : Db.Need(ortho, 3, "ortho");
			return Add(new Geom { Type = "sphere", P = Db.Need(center, 3, "center"), R = radius, Q = Join(a, o) });
		}

		public static long HC_Insert_Shell(int pcount, float[] points, int flistLength, int[] faces)
		{
			if (flistLength < 0) throw new ArgumentOutOfRangeException("flistLength");
			if (flistLength > 0 && (faces == null || faces.Length < flistLength)) throw new ArgumentException("faces holds fewer than flistLength entries");
			int[] f = new int[flistLength];
			if (flistLength > 0) Array.Copy(faces, f, flistLength);
			Geom g = new Geom { Type = "shell", P = Pts(pcount, points, "points"), F = f };
			CheckFaces(g);
			return Add(g);
		}

		private static void CheckFaces(Geom g)
		{
			int n = PointCount(g), i = 0;
			while (i < g.F.Length)
			{
				int m = Math.Abs(g.F[i]);
				if (i + 1 + m > g.F.Length) throw new ArgumentException("the face list ends inside a face");
				for (int j = 1; j <= m; j++)
					if (g.F[i + j] < 0 || g.F[i + j] >= n) throw new ArgumentException("face list index " + g.F[i + j] + " is not a point of the shell");
				i += 1 + m;
			}
		}

		public static long HC_Insert_Mesh(int rows, int columns, float[] points)
		{
			if (rows < 0 || columns < 0) throw new ArgumentOutOfRangeException("rows");
			return Add(new Geom { Type = "mesh", N1 = rows, N2 = columns, P = Pts(rows * columns, points, "points") });
		}

		public static long HC_Insert_Grid(CharPointer type, float[] origin, float[] ref1, float[] ref2, int count1, int count2)
		{
			string t = Db.Lower(Db.Str(type)) ?? "quadrilateral";
			return Add(new Geom { Type = "grid", S = t, P = Db.Need(origin, 3, "origin"), Q = Join(Db.Need(ref1, 3, "ref1"), Db.Need(ref2, 3, "ref2")), N1 = count1, N2 = count2 });
		}

		/// <summary>The format is an option list ("rgba, name=foo"); the data is 4 bytes per pixel, row by row.</summary>
		public static long HC_Insert_Image(float x, float y, float z, CharPointer format, int width, int height, byte[] data)
		{
			if (width < 0 || height < 0) throw new ArgumentOutOfRangeException("width");
			string f = Db.Str(format) ?? "rgba";
			int size = width * height * 4;
			byte[] d = new byte[size];
			if (data != null) Array.Copy(data, d, Math.Min(size, data.Length));
			return Add(new Geom { Type = "image", P = new[] { x, y, z }, S = f, Name = ImageName(f), N1 = width, N2 = height, Data = d });
		}

		private static string ImageName(string format)
		{
			foreach (Opt o in ParseOptions(format))
				if (o.Key == "name") return OptValue(o).Trim('"', '\'');
			return null;
		}

		/// <summary>Decodes a picture file to RGBA; a missing file throws FileNotFoundException.</summary>
		public static long HC_Insert_Image_From_File(float x, float y, float z, CharPointer name, CharPointer filename)
		{
			string file = Db.Str(filename);
			if (file == null || !File.Exists(file)) throw new FileNotFoundException("no image file", file);
			ImageResult img;
			using (FileStream fs = File.OpenRead(file))
				img = ImageResult.FromStream(fs, ColorComponents.RedGreenBlueAlpha);
			string n = Db.Str(name);
			string format = n == null ? "rgba" : "rgba, name=" + n;
			using (StringPtr f = new StringPtr(format))
				return HC_Insert_Image(x, y, z, f.ToCharPointer(), img.Width, img.Height, img.Data);
		}

		public static long HC_Insert_Text(float x, float y, float z, CharPointer text) { return Add(new Geom { Type = "text", P = new[] { x, y, z }, S = Db.Str(text) ?? "" }); }

		public static long HC_Insert_String_Cursor(long textKey, int row, int column)
		{
			Geom t = Db.GetGeom(textKey, "text");
			return Add(new Geom { Type = "string cursor", Target = t.Key, N1 = row, N2 = column });
		}

		public static long HC_Insert_NURBS_Curve(int degree, int cpcount, float[] points, float[] weights, float[] knots, float start, float end)
		{
			return Add(new Geom { Type = "nurbs curve", Deg = degree, P = Pts(cpcount, points, "points"), Q = weights == null ? null : Db.Need(weights, cpcount, "weights"), K1 = knots == null ? null : Db.Need(knots, cpcount + degree + 1, "knots"), Start = start, End = end });
		}

		public static long HC_Insert_NURBS_Surface(int udegree, int vdegree, int ucount, int vcount, float[] points, float[] weights, float[] uknots, float[] vknots)
		{
			return Add(new Geom
			{
				Type = "nurbs surface", Deg = udegree, Deg2 = vdegree, N1 = ucount, N2 = vcount, P = Pts(ucount * vcount, points, "points"),
				Q = weights == null ? null : Db.Need(weights, ucount * vcount, "weights"),
				K1 = uknots == null ? null : Db.Need(uknots, ucount + udegree + 1, "uknots"), K2 = vknots == null ? null : Db.Need(vknots, vcount + vdegree + 1, "vknots")
			});
		}

		public static long HC_Insert_Cutting_Plane(float a, float b, float c, float d) { return Add(new Geom { Type = "cutting plane", Q = new[] { a, b, c, d } }); }

		public static long HC_Insert_Cutting_Section(int count, float[] planes)
		{
			if (count < 0) throw new ArgumentOutOfRangeException("count");
			return Add(new Geom { Type = "cutting section", Q = Db.Need(planes, count * 4, "planes") });
		}

		public static long HC_Insert_Distant_Light(float di, float dj, float dk) { return Add(new Geom { Type = "distant light", P = new[] { di, dj, dk } }); }
		public static long HC_Insert_Local_Light(float x, float y, float z) { return Add(new Geom { Type = "local light", P = new[] { x, y, z } }); }

		public static long HC_Insert_Spot_Light(float[] position, float[] target, CharPointer options)
		{
			return Add(new Geom { Type = "spot light", P = Db.Need(position, 3, "position"), Q = Db.Need(target, 3, "target"), S = Db.Str(options) ?? "" });
		}

		/// <summary>Into the named segment: the outline, a closed polyline of 5 points at z=0, whose key is returned; fill != 0 puts a polygon of the 4 corners under it.</summary>
		public static long HC_Insert_Rectangle(CharPointer segment, float left, float top, float right, float bottom, int fill, bool b)
		{
			Seg s = Db.Resolve(Db.Str(segment), true);
			float[] corners = { left, bottom, 0, right, bottom, 0, right, top, 0, left, top, 0 };
			Geom g = null;
			foreach (Geom part in fill != 0 ? new[] { new Geom { Type = "polygon", P = corners }, new Geom { Type = "polyline", P = Join(corners, new[] { left, bottom, 0f }) } }
				: new[] { new Geom { Type = "polyline", P = Join(corners, new[] { left, bottom, 0f }) } })
			{
				g = part;
				g.Key = Db.NewKey();
				g.Owner = s;
				Db.Items[g.Key] = g;
				s.Children.Add(g);
			}
			return g.Key;
		}

		#endregion

		#region Show and edit

		public static void HC_Show_Line(long key, out float[] points) { points = (float[])Db.GetGeom(key, "line").P.Clone(); }

		public static void HC_Edit_Line(long key, float xa, float ya, float za, float xb, float yb, float zb) { Db.GetGeom(key, "line").P = new[] { xa, ya, za, xb, yb, zb }; }

		public static void HC_Show_Marker(long key, out float x, out float y, out float z)
		{
			float[] p = Db.GetGeom(key, "marker").P;
			x = p[0]; y = p[1]; z = p[2];
		}

		public static void HC_Edit_Marker(long key, float x, float y, float z) { Db.GetGeom(key, "marker").P = new[] { x, y, z }; }
		public static void HC_Show_Polyline(long key, out float[] points) { points = (float[])Db.GetGeom(key, "polyline").P.Clone(); }
		public static void HC_Edit_Polyline(long key, int count, float[] points) { Db.GetGeom(key, "polyline").P = Pts(count, points, "points"); }
		public static void HC_Show_Polygon(long key, out float[] points) { points = (float[])Db.GetGeom(key, "polygon").P.Clone(); }
		public static void HC_Edit_Polygon(long key, int count, float[] points) { Db.GetGeom(key, "polygon").P = Pts(count, points, "points"); }

		public static void HC_Show_Circle(long key, out float[] points) { points = (float[])Db.GetGeom(key, "circle").P.Clone(); }
		public static void HC_Edit_Circle(long key, float[] points) { Db.GetGeom(key, "circle").P = Db.Need(points, 9, "points"); }
		public static void HC_Show_Circular_Arc(long key, out float[] points) { points = (float[])Db.GetGeom(key, "circular arc").P.Clone(); }
		public static void HC_Edit_Circular_Arc(long key, float[] points) { Db.GetGeom(key, "circular arc").P = Db.Need(points, 9, "points"); }
		public static void HC_Show_Circular_Chord(long key, out float[] points) { points = (float[])Db.GetGeom(key, "circular chord").P.Clone(); }
		public static void HC_Edit_Circular_Chord(long key, float[] points) { Db.GetGeom(key, "circular chord").P = Db.Need(points, 9, "points"); }
		public static void HC_Show_Circular_Wedge(long key, out float[] points) { points = (float[])Db.GetGeom(key, "circular wedge").P.Clone(); }
		public static void HC_Edit_Circular_Wedge(long key, float[] points) { Db.GetGeom(key, "circular wedge").P = Db.Need(points, 9, "points"); }

		/// <summary>Moves a circle, circular arc/chord/wedge, ellipse or elliptical arc so that its centre is at the point.</summary>
		public static void HC_Set_Circular_Center_By_Key(long key, float x, float y, float z)
		{
			Geom g = Db.GetGeom(key, "circle", "circular arc", "circular chord", "circular wedge", "ellipse", "elliptical arc");
			float[] c;
			if (g.Type == "ellipse" || g.Type == "elliptical arc") c = Db.Take(g.P, 0, 3);
			else { float r; float[] n; Circle3(g.P, out c, out r, out n); }
			float[] d = VM.Sub(new[] { x, y, z }, c);
			for (int i = 0; i < g.P.Length; i++) g.P[i] += d[i % 3];
		}

		public static void HC_Show_Ellipse(long key, out float[] points) { points = (float[])Db.GetGeom(key, "ellipse").P.Clone(); }
		public static void HC_Edit_Ellipse(long key, float[] points) { Db.GetGeom(key, "ellipse").P = Db.Need(points, 9, "points"); }

		public static void HC_Show_Elliptical_Arc(long key, out float[] points, out float start, out float end)
		{
			Geom g = Db.GetGeom(key, "elliptical arc");
			points = (float[])g.P.Clone();
			start = g.Start;
			end = g.End;
		}

		public static void HC_Edit_Elliptical_Arc(long key, float[] points, float start, float end)
		{
			Geom g = Db.GetGeom(key, "elliptical arc");
			g.P = Db.Need(points, 9, "points");
			g.Start = start;
			g.End = end;
		}

		public static void HC_Show_Cylinder(long key, out float[] p1, out float[] p2, out float radius, out string cap)
		{
			Geom g = Db.GetGeom(key, "cylinder");
			p1 = Db.Take(g.P, 0, 3);
			p2 = Db.Take(g.P, 3, 3);
			radius = g.R;
			cap = g.S;
		}

		public static void HC_Show_PolyCylinder(long key, out float[] points, out float[] radii, out string capping)
		{
			Geom g = Db.GetGeom(key, "polycylinder");
			points = (float[])g.P.Clone();
			radii = (float[])g.Q.Clone();
			capping = g.S;
		}

		/// <summary>points and radii point at floats; a count of 0 or a null pointer (or capping) keeps that part.</summary>
		public static unsafe void HC_Edit_PolyCylinder(long key, int pCount, nint points, int rCount, nint radii, CharPointer capping)
		{
			Geom g = Db.GetGeom(key, "polycylinder");
			if (pCount > 0 && points != 0)
			{
				float[] p = new float[pCount * 3];
				Marshal.Copy(points, p, 0, p.Length);
				g.P = p;
			}
			if (rCount > 0 && radii != 0)
			{
				float[] r = new float[rCount];
				Marshal.Copy(radii, r, 0, r.Length);
				g.Q = r;
			}
			if (!capping.IsNull) g.S = Cap(capping.Value);
		}

		public static void HC_Show_Text(long key, out float x, out float y, out float z, out string text)
		{
			Geom g = Db.GetGeom(key, "text");
			x = g.P[0]; y = g.P[1]; z = g.P[2];
			text = g.S;
		}

		public static void HC_Edit_Text(long key, CharPointer text) { Db.GetGeom(key, "text").S = Db.Str(text) ?? ""; }
		public static void HC_Move_Text(long key, float x, float y, float z) { Db.GetGeom(key, "text").P = new[] { x, y, z }; }

		public static void HC_Show_Distant_Light(long key, out float di, out float dj, out float dk)
		{
			float[] p = Db.GetGeom(key, "distant light").P;
			di = p[0]; dj = p[1]; dk = p[2];
		}

		public static void HC_Move_Distant_Light(long key, float di, float dj, float dk) { Db.GetGeom(key, "distant light").P = new[] { di, dj, dk }; }

		public static void HC_Show_Local_Light(long key, out float x, out float y, out float z)
		{
			float[] p = Db.GetGeom(key, "local light").P;
			x = p[0]; y = p[1]; z = p[2];
		}

		public static void HC_Show_Spot_Light(long key, out float[] position, out float[] target, out string options)
		{
			Geom g = Db.GetGeom(key, "spot light");
			position = (float[])g.P.Clone();
			target = (float[])g.Q.Clone();
			options = g.S;
		}

		/// <summary>Moves a local or spot light.</summary>
		public static void HC_Move_Light_Position(long key, float x, float y, float z) { Db.GetGeom(key, "local light", "spot light").P = new[] { x, y, z }; }

		public static void HC_Move_Light_Target(long key, float x, float y, float z) { Db.GetGeom(key, "spot light").Q = new[] { x, y, z }; }

		public static void HC_Show_Image(long key, out float x, out float y, out float z, out string format, out int width, out int height, out byte[] data)
		{
			Geom g = Db.GetGeom(key, "image");
			x = g.P[0]; y = g.P[1]; z = g.P[2];
			format = g.S;
			width = g.N1;
			height = g.N2;
			data = (byte[])g.Data.Clone();
		}

		/// <summary>The name given in the image's format; null when none.</summary>
		public static void HC_Show_Image_Name(long key, out string name) { name = Db.GetGeom(key, "image").Name; }

		public static void HC_Show_Mesh(long key, out int rows, out int columns, out float[] points)
		{
			Geom g = Db.GetGeom(key, "mesh");
			rows = g.N1;
			columns = g.N2;
			points = (float[])g.P.Clone();
		}

		/// <summary>Replaces the points offset .. offset+count-1.</summary>
		public static void HC_Edit_Mesh(long key, int offset, int count, float[] points)
		{
			Geom g = Db.GetGeom(key, "mesh");
			if (offset < 0 || count < 0 || offset + count > PointCount(g)) throw new ArgumentOutOfRangeException("offset");
			Array.Copy(Pts(count, points, "points"), 0, g.P, offset * 3, count * 3);
		}

		public static void HC_Show_Grid(long key, out string type, out float[] origin, out float[] ref1, out float[] ref2, out int count1, out int count2)
		{
			Geom g = Db.GetGeom(key, "grid");
			type = g.S;
			origin = (float[])g.P.Clone();
			ref1 = Db.Take(g.Q, 0, 3);
			ref2 = Db.Take(g.Q, 3, 3);
			count1 = g.N1;
			count2 = g.N2;
		}

		#endregion

		#region Shells and meshes

		public static void HC_Show_Shell_Size(long key, out int pcount, out int flistLength)
		{
			Geom g = Db.GetGeom(key, "shell");
			pcount = PointCount(g);
			flistLength = g.F.Length;
		}

		public static void HC_Show_Shell(long key, out float[] points, out int[] faces)
		{
			Geom g = Db.GetGeom(key, "shell");
			points = (float[])g.P.Clone();
			faces = (int[])g.F.Clone();
		}

		public static void HC_Show_Shell_Face_Count(long key, out int count) { count = FaceCount(Db.GetGeom(key, "shell")); }

		/// <summary>
		/// At offset, the first min(ndelete, insert) points are replaced, then the remaining ndelete points
		/// are deleted (with the faces that use them) or the remaining new points inserted; face indices
		/// and vertex attributes follow their points.
		/// </summary>
		public static void HC_Edit_Shell_Points(long key, int offset, int ndelete, int insert, float[] points)
		{
			Geom g = Db.GetGeom(key, "shell");
			int n = PointCount(g);
			if (offset < 0 || ndelete < 0 || insert < 0 || offset + ndelete > n) throw new ArgumentOutOfRangeException("offset");
			float[] np = insert > 0 ? Pts(insert, points, "points") : new float[0];
			int replace = Math.Min(ndelete, insert);
			Array.Copy(np, 0, g.P, offset * 3, replace * 3);
			int del = ndelete - replace, ins = insert - replace, at = offset + replace;
			if (del == 0 && ins == 0) return;
			List<float> list = g.P.ToList();
			list.RemoveRange(at * 3, del * 3);
			list.InsertRange(at * 3, np.Skip(replace * 3));
			g.P = list.ToArray();
			Func<int, int> map = i => i < at ? i : i < at + del ? -1 : i - del + ins;
			List<int> faces = new List<int>();
			int k = 0, face = 0;
			Dictionary<int, float[]> fn = new Dictionary<int, float[]>();
			Dictionary<int, string> fc = new Dictionary<int, string>();
			int newFace = 0;
			while (k < g.F.Length)
			{
				int m = Math.Abs(g.F[k]);
				int[] idx = g.F.Skip(k + 1).Take(m).Select(map).ToArray();
				if (idx.All(i => i >= 0))
				{
					faces.Add(g.F[k]);
					faces.AddRange(idx);
					if (g.F[k] > 0)
					{
						float[] v; string c;
						if (g.FNormals.TryGetValue(face, out v)) fn[newFace] = v;
						if (g.FColors.TryGetValue(face, out c)) fc[newFace] = c;
						newFace++;
					}
				}
				if (g.F[k] > 0) face++;
				k += 1 + m;
			}
			g.F = faces.ToArray();
			g.FNormals = fn;
			g.FColors = fc;
			g.VNormals = Remap(g.VNormals, map);
			g.VColors = Remap(g.VColors, map);
			g.VParams = Remap(g.VParams, map);
			g.ENormals = RemapEdges(g.ENormals, map);
			g.EColors = RemapEdges(g.EColors, map);
		}

		private static Dictionary<int, T> Remap<T>(Dictionary<int, T> d, Func<int, int> map)
		{
			Dictionary<int, T> r = new Dictionary<int, T>();
			foreach (KeyValuePair<int, T> kv in d) { int i = map(kv.Key); if (i >= 0) r[i] = kv.Value; }
			return r;
		}

		private static Dictionary<long, T> RemapEdges<T>(Dictionary<long, T> d, Func<int, int> map)
		{
			Dictionary<long, T> r = new Dictionary<long, T>();
			foreach (KeyValuePair<long, T> kv in d)
			{
				int a = map((int)(kv.Key >> 32)), b = map((int)(kv.Key & 0xffffffff));
				if (a >= 0 && b >= 0) r[EdgeId(a, b)] = kv.Value;
			}
			return r;
		}

		/// <summary>Replaces ndelete face-list entries at offset with insert entries of list; face attributes
		/// of the faces wholly before offset stay, the others are dropped.</summary>
		public static void HC_Edit_Shell_Faces(long key, int offset, int ndelete, int insert, int[] list)
		{
			Geom g = Db.GetGeom(key, "shell");
			if (offset < 0 || ndelete < 0 || insert < 0 || offset + ndelete > g.F.Length) throw new ArgumentOutOfRangeException("offset");
			if (insert > 0 && (list == null || list.Length < insert)) throw new ArgumentException("list holds fewer than insert entries");
			int[] old = g.F;
			List<int> f = old.Take(offset).ToList();
			if (insert > 0) f.AddRange(list.Take(insert));
			f.AddRange(old.Skip(offset + ndelete));
			g.F = f.ToArray();
			try { CheckFaces(g); }
			catch { g.F = old; throw; }
			int kept = 0, k = 0;
			while (k < old.Length && k + 1 + Math.Abs(old[k]) <= offset) { if (old[k] > 0) kept++; k += 1 + Math.Abs(old[k]); }
			foreach (int i in g.FNormals.Keys.Where(i => i >= kept).ToList()) g.FNormals.Remove(i);
			foreach (int i in g.FColors.Keys.Where(i => i >= kept).ToList()) g.FColors.Remove(i);
		}

		private static void CheckRange(int offset, int count, int size)
		{
			if (offset < 0 || count < 0 || offset + count > size) throw new ArgumentOutOfRangeException("offset", "range " + offset + "+" + count + " outside 0.." + size);
		}

		private static Geom Surface(long key) { return Db.GetGeom(key, "shell", "mesh"); }

		public static void HC_MSet_Vertex_Normals(long key, int offset, int count, float[] normals)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			float[] n = Pts(count, normals, "normals");
			for (int i = 0; i < count; i++) g.VNormals[offset + i] = Db.Take(n, i * 3, 3);
		}

		public static void HC_MUnSet_Vertex_Normals(long key, int offset, int count)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			for (int i = 0; i < count; i++) g.VNormals.Remove(offset + i);
		}

		/// <summary>The explicit normals; NaN where none is set.</summary>
		public static void HC_MShow_Vertex_Normals(long key, int offset, int count, float[] normals)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			for (int i = 0; i < count; i++)
			{
				float[] v;
				if (!g.VNormals.TryGetValue(offset + i, out v)) v = new[] { float.NaN, float.NaN, float.NaN };
				Array.Copy(v, 0, normals, i * 3, 3);
			}
		}

		/// <summary>The normal of each vertex: the explicit one, else the average of the normals of its faces.</summary>
		internal static float[][] NetVertexNormals(Geom g)
		{
			int n = PointCount(g);
			float[][] sum = new float[n][];
			for (int i = 0; i < n; i++) sum[i] = new float[3];
			List<int[]> faces = Faces(g);
			for (int f = 0; f < faces.Count; f++)
			{
				float[] fnormal = NetFaceNormal(g, faces, f);
				foreach (int v in faces[f]) sum[v] = VM.Add(sum[v], fnormal);
			}
			for (int i = 0; i < n; i++)
			{
				float[] v;
				sum[i] = g.VNormals.TryGetValue(i, out v) ? (float[])v.Clone() : VM.Norm(sum[i]);
			}
			return sum;
		}

		private static float[] NetFaceNormal(Geom g, List<int[]> faces, int f)
		{
			float[] v;
			return g.FNormals.TryGetValue(f, out v) ? v : FaceNormal(g, faces[f]);
		}

		public static void HC_MShow_Net_Vertex_Normals(long key, int offset, int count, float[] normals)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			float[][] all = NetVertexNormals(g);
			for (int i = 0; i < count; i++) Array.Copy(all[offset + i], 0, normals, i * 3, 3);
		}

		public static void HC_MSet_Face_Normals(long key, int offset, int count, float[] normals)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, FaceCount(g));
			float[] n = Pts(count, normals, "normals");
			for (int i = 0; i < count; i++) g.FNormals[offset + i] = Db.Take(n, i * 3, 3);
		}

		public static void HC_MUnSet_Face_Normals(long key, int offset, int count)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, FaceCount(g));
			for (int i = 0; i < count; i++) g.FNormals.Remove(offset + i);
		}

		/// <summary>The explicit face normals; NaN where none is set.</summary>
		public static void HC_MShow_Face_Normals(long key, int offset, int count, float[] normals)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, FaceCount(g));
			for (int i = 0; i < count; i++)
			{
				float[] v;
				if (!g.FNormals.TryGetValue(offset + i, out v)) v = new[] { float.NaN, float.NaN, float.NaN };
				Array.Copy(v, 0, normals, i * 3, 3);
			}
		}

		/// <summary>The explicit face normals, else the ones computed from the points.</summary>
		public static void HC_MShow_Net_Face_Normals(long key, int offset, int count, float[] normals)
		{
			Geom g = Surface(key);
			List<int[]> faces = Faces(g);
			CheckRange(offset, count, faces.Count);
			for (int i = 0; i < count; i++) Array.Copy(NetFaceNormal(g, faces, offset + i), 0, normals, i * 3, 3);
		}

		/// <summary>Texture parameters, width values per vertex.</summary>
		public static void HC_MSet_Vertex_Parameters(long key, int offset, int count, int width, float[] parameters)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			if (width < 1) throw new ArgumentOutOfRangeException("width");
			float[] p = Db.Need(parameters, count * width, "parameters");
			if (g.PWidth != width) g.VParams.Clear();
			g.PWidth = width;
			for (int i = 0; i < count; i++) g.VParams[offset + i] = Db.Take(p, i * width, width);
		}

		public static void HC_MUnSet_Vertex_Parameters(long key, int offset, int count)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			for (int i = 0; i < count; i++) g.VParams.Remove(offset + i);
			if (g.VParams.Count == 0) g.PWidth = 0;
		}

		/// <summary>The parameters (width per vertex; 0 when none is set); NaN for vertices without any.</summary>
		public static void HC_MShow_Vertex_Parameters(long key, int offset, int count, out int width, float[] parameters)
		{
			Geom g = Surface(key);
			CheckRange(offset, count, PointCount(g));
			width = g.PWidth;
			if (width == 0) return;
			for (int i = 0; i < count; i++)
			{
				float[] v;
				for (int j = 0; j < width; j++)
					parameters[i * width + j] = g.VParams.TryGetValue(offset + i, out v) ? v[j] : float.NaN;
			}
		}

		#endregion
	}
}

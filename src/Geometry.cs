using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;
using QUADATO.Harness.MathLib.Styling;

namespace QUADATO.Harness.Hoops
{
	/// <summary>
	/// Base of every geometry wrapper: type checks by the engine's type string, the static
	/// inserts into the open segment, and the overridable point and serialization members.
	/// </summary>
	public class Geometry : Key
	{
		#region constructors

		public Geometry(long key) : base(key)
		{
		}

		#endregion constructors

		#region type checks

		public bool IsLine() { return KeyType == "line"; }
		public bool IsMarker() { return KeyType == "marker"; }
		public bool IsPolyline() { return KeyType == "polyline"; }
		public bool IsPolygon() { return KeyType == "polygon"; }
		public bool IsCircle() { return KeyType == "circle"; }
		public bool IsCircularArc() { return KeyType == "circular arc"; }
		public bool IsCircularChord() { return KeyType == "circular chord"; }
		public bool IsCircularWedge() { return KeyType == "circular wedge"; }
		public bool IsEllipse() { return KeyType == "ellipse"; }
		public bool IsEllipticalArc() { return KeyType == "elliptical arc"; }
		public bool IsCylinder() { return KeyType == "cylinder"; }
		public bool IsPolycylinder() { return KeyType == "polycylinder"; }
		public bool IsSphere() { return KeyType == "sphere"; }
		public bool IsShell() { return KeyType == "shell"; }
		public bool IsMesh() { return KeyType == "mesh"; }
		public bool IsGrid() { return KeyType == "grid"; }
		public bool IsImage() { return KeyType == "image"; }
		public bool IsText() { return KeyType == "text"; }
		public bool IsStringCursor() { return KeyType == "string cursor"; }
		public bool IsNurbsCurve() { return KeyType == "nurbs curve"; }
		public bool IsNurbsSurface() { return KeyType == "nurbs surface"; }
		public bool IsCuttingPlane() { return KeyType == "cutting plane"; }
		public bool IsCuttingSection() { return KeyType == "cutting section"; }
		public bool IsDistantLight() { return KeyType == "distant light"; }
		public bool IsLocalLight() { return KeyType == "local light"; }
		public bool IsSpotLight() { return KeyType == "spot light"; }

		/// <summary>
		/// Circles, circular arcs, chords and wedges, ellipses and elliptical arcs.
		/// </summary>
		public bool IsFlatGeometry()
		{
			switch (KeyType)
			{
				case "circle":
				case "circular arc":
				case "circular chord":
				case "circular wedge":
				case "ellipse":
				case "elliptical arc":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Geometry described by a point array: lines, markers, polylines, polygons,
		/// polycylinders and the flat kinds.
		/// </summary>
		public bool IsPointGeometry()
		{
			switch (KeyType)
			{
				case "line":
				case "marker":
				case "polyline":
				case "polygon":
				case "polycylinder":
					return true;
				default:
					return IsFlatGeometry();
			}
		}

		public bool IsVertexGeometry()
		{
			string type = KeyType;
			return type == "shell" || type == "mesh";
		}

		#endregion type checks

		#region typed wrapper

		/// <summary>
		/// The typed wrapper for the key's type; null for segments, includes, styles, references
		/// and unknown keys.
		/// </summary>
		internal static Geometry FromKey(long key)
		{
			string type;
			Module1.HC_Show_Key_Type(key, out type);
			switch (type)
			{
				case "line": return new Line(key);
				case "marker": return new Marker(key);
				case "polyline": return new Polyline(key);
				case "polygon": return new Polygon(key);
				case "circle": return new Circle(key);
				case "circular arc": return new CircularArc(key);
				case "circular chord": return new CircularChord(key);
				case "circular wedge": return new CircularWedge(key);
				case "ellipse": return new Ellipse(key);
				case "elliptical arc": return new EllipticalArc(key);
				case "cylinder": return new Cylinder(key);
				case "polycylinder": return new Polycylinder(key);
				case "sphere": return new Sphere(key);
				case "shell": return new Shell(key);
				case "mesh": return new Mesh(key);
				case "grid": return new Grid(key);
				case "image": return new Image(key);
				case "text": return new Text(key);
				case "string cursor": return new StringCursor(key);
				case "nurbs curve": return new NurbsCurve(key);
				case "nurbs surface": return new NurbsSurface(key);
				case "cutting plane": return new CuttingPlane(key);
				case "cutting section": return new CuttingSection(key);
				case "distant light": return new DistantLight(key);
				case "local light": return new LocalLight(key);
				case "spot light": return new SpotLight(key);
				default: return null;
			}
		}

		#endregion typed wrapper

		#region inserts into the open segment

		public static Circle InsertCircle(Point3 center, double radius, Vector3 normal)
		{
			return new Circle(Module1.HC_Insert_Circle_By_Radius(ToArray(center), (float)radius, ToArray(normal)));
		}

		public static Circle InsertCircle(Point3 center, double radius)
		{
			return InsertCircle(center, radius, new Vector3(0, 0, 1));
		}

		public static Circle InsertCircle(Point3 p1, Point3 p2, Point3 p3)
		{
			return new Circle(Module1.HC_Insert_Circle(ToArray(p1), ToArray(p2), ToArray(p3)));
		}

		/// <summary>
		/// A unit circle around the origin in the XY plane.
		/// </summary>
		public static Circle InsertCircle()
		{
			return InsertCircle(Point3.Zero, 1.0);
		}

		public static CircularArc InsertCircularArc(Point3 p1, Point3 p2, Point3 p3)
		{
			return new CircularArc(Module1.HC_Insert_Circular_Arc(ToArray(p1), ToArray(p2), ToArray(p3)));
		}

		/// <summary>
		/// The upper half of the unit circle in the XY plane.
		/// </summary>
		public static CircularArc InsertCircularArc()
		{
			return InsertCircularArc(new Point3(1, 0, 0), new Point3(0, 1, 0), new Point3(-1, 0, 0));
		}

		public static CircularChord InsertCircularChord(Point3 p1, Point3 p2, Point3 p3)
		{
			return new CircularChord(Module1.HC_Insert_Circular_Chord(ToArray(p1), ToArray(p2), ToArray(p3)));
		}

		public static CircularChord InsertCircularChord()
		{
			return InsertCircularChord(new Point3(1, 0, 0), new Point3(0, 1, 0), new Point3(-1, 0, 0));
		}

		public static CircularWedge InsertCircularWedge(Point3 p1, Point3 p2, Point3 p3)
		{
			return new CircularWedge(Module1.HC_Insert_Circular_Wedge(ToArray(p1), ToArray(p2), ToArray(p3)));
		}

		public static CircularWedge InsertCircularWedge()
		{
			return InsertCircularWedge(new Point3(1, 0, 0), new Point3(0, 1, 0), new Point3(-1, 0, 0));
		}

		public static CuttingPlane InsertCuttingPlane(float a, float b, float c, float d)
		{
			return new CuttingPlane(Module1.HC_Insert_Cutting_Plane(a, b, c, d));
		}

		/// <summary>
		/// The plane z = 0.
		/// </summary>
		public static CuttingPlane InsertCuttingPlane()
		{
			return InsertCuttingPlane(0, 0, 1, 0);
		}

		/// <summary>
		/// A section of the one plane z = 0.
		/// </summary>
		public static CuttingSection InsertCuttingSection()
		{
			return new CuttingSection(Module1.HC_Insert_Cutting_Section(1, new float[] { 0, 0, 1, 0 }));
		}

		/// <summary>
		/// A closed cone shell built by the math library, moved to the given center.
		/// </summary>
		public static Shell InsertCone(Point3 center, float radius, float height)
		{
			Point3[] positions = null;
			int[] indices = null;
			QUADATO.Harness.MathLib.Geometries.Primitives.CreateCone(radius, height, ConeStrips, ref positions, ref indices);
			for (int i = 0; i < positions.Length; i++)
				positions[i] = positions[i] + center;
			return InsertShell(positions, indices, null, null, false);
		}

		public static Cylinder InsertCylinder(Point3 p1, Point3 p2, float radius, string cap)
		{
			using (var capString = new StringPtr(cap))
				return new Cylinder(Module1.HC_Insert_Cylinder(ToArray(p1), ToArray(p2), radius, capString.ToCharPointer()));
		}

		/// <summary>
		/// Both ends capped.
		/// </summary>
		public static Cylinder InsertCylinder(Point3 p1, Point3 p2, float radius)
		{
			return InsertCylinder(p1, p2, radius, "both");
		}

		/// <summary>
		/// A unit cylinder from the origin along +Z.
		/// </summary>
		public static Cylinder InsertCylinder()
		{
			return InsertCylinder(Point3.Zero, new Point3(0, 0, 1), 1f);
		}

		public static Ellipse InsertEllipse(Point3 center, Point3 major, Point3 minor)
		{
			return new Ellipse(Module1.HC_Insert_Ellipse(ToArray(center), ToArray(major), ToArray(minor)));
		}

		/// <summary>
		/// An ellipse around the origin with semi-axes 1 (X) and 0.5 (Y).
		/// </summary>
		public static Ellipse InsertEllipse()
		{
			return InsertEllipse(Point3.Zero, new Point3(1, 0, 0), new Point3(0, 0.5f, 0));
		}

		public static EllipticalArc InsertEllipticalArc(Point3 center, Point3 major, Point3 minor, float start, float end)
		{
			return new EllipticalArc(Module1.HC_Insert_Elliptical_Arc(ToArray(center), ToArray(major), ToArray(minor), start, end));
		}

		/// <summary>
		/// The first half of the default ellipse.
		/// </summary>
		public static EllipticalArc InsertEllipticalArc()
		{
			return InsertEllipticalArc(Point3.Zero, new Point3(1, 0, 0), new Point3(0, 0.5f, 0), 0f, 0.5f);
		}

		/// <summary>
		/// A 10 x 10 quadrilateral grid of unit cells in the XY plane.
		/// </summary>
		public static Grid InsertGrid()
		{
			return InsertGrid(Point3.Zero, new Point3(1, 0, 0), new Point3(0, 1, 0), 10, 10, false);
		}

		public static Grid InsertGrid(Point3 origin, Point3 ref1, Point3 ref2, int count1, int count2, bool radial)
		{
			using (var type = new StringPtr(radial ? "radial" : "quadrilateral"))
				return new Grid(Module1.HC_Insert_Grid(type.ToCharPointer(), ToArray(origin), ToArray(ref1), ToArray(ref2), count1, count2));
		}

		/// <summary>
		/// Loads the image from a file; an empty name leaves the image unnamed.
		/// </summary>
		public static Image InsertImage(string name, Point3 center, string filename)
		{
			using (var nameString = new StringPtr(string.IsNullOrEmpty(name) ? null : name))
			using (var fileString = new StringPtr(filename))
				return new Image(Module1.HC_Insert_Image_From_File(center.x, center.y, center.z, nameString.ToCharPointer(), fileString.ToCharPointer()));
		}

		/// <summary>
		/// pixels[row, column]: the first index is the image row (height), the second the column
		/// (width); each pixel becomes opaque RGBA bytes.
		/// </summary>
		public static Image InsertImage(string name, Point3 center, FlexColor[,] pixels)
		{
			int height = pixels.GetLength(0);
			int width = pixels.GetLength(1);
			var data = new byte[width * height * 4];
			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					FlexColor c = pixels[row, col];
					int i = (row * width + col) * 4;
					data[i] = ToByte(c.R);
					data[i + 1] = ToByte(c.G);
					data[i + 2] = ToByte(c.B);
					data[i + 3] = 255;
				}
			}
			return InsertImage(name, center, width, height, data);
		}

		/// <summary>
		/// data holds RGBA bytes, row by row; null gives a blank (transparent black) image.
		/// </summary>
		public static Image InsertImage(string name, Point3 center, int width, int height, byte[] data)
		{
			if (data == null)
				data = new byte[width * height * 4];
			string format = "rgba";
			if (!string.IsNullOrEmpty(name))
				format += ", name=" + name;
			using (var formatString = new StringPtr(format))
				return new Image(Module1.HC_Insert_Image(center.x, center.y, center.z, formatString.ToCharPointer(), width, height, data));
		}

		/// <summary>
		/// A blank unnamed 1 x 1 image at the origin.
		/// </summary>
		public static Image InsertImage()
		{
			return InsertImage(string.Empty, Point3.Zero, 1, 1, null);
		}

		/// <summary>
		/// The line from points[offset] to points[offset + 1].
		/// </summary>
		public static Line InsertLine(Point3[] points, int offset)
		{
			return InsertLine(points[offset], points[offset + 1]);
		}

		public static Line InsertLine(Point3 a, Point3 b)
		{
			return new Line(Module1.HC_Insert_Line(a.x, a.y, a.z, b.x, b.y, b.z));
		}

		/// <summary>
		/// A zero-length line at the origin.
		/// </summary>
		public static Line InsertLine()
		{
			return InsertLine(Point3.Zero, Point3.Zero);
		}

		public static Marker InsertMarker(Point3 point)
		{
			return new Marker(Module1.HC_Insert_Marker(point.x, point.y, point.z));
		}

		public static Marker InsertMarker()
		{
			return InsertMarker(Point3.Zero);
		}

		/// <summary>
		/// points[row, column]; tcoords, when given, has the same shape.
		/// </summary>
		public static Mesh InsertMesh(Point3[,] points, TCoord[,] tcoords)
		{
			int rows = points.GetLength(0);
			int columns = points.GetLength(1);
			var flat = new Point3[rows * columns];
			for (int r = 0; r < rows; r++)
				for (int c = 0; c < columns; c++)
					flat[r * columns + c] = points[r, c];
			long key = Module1.HC_Insert_Mesh(rows, columns, ToArray(flat));
			if (tcoords != null)
			{
				var parameters = new float[rows * columns * 2];
				for (int r = 0; r < rows; r++)
				{
					for (int c = 0; c < columns; c++)
					{
						parameters[(r * columns + c) * 2] = tcoords[r, c].u;
						parameters[(r * columns + c) * 2 + 1] = tcoords[r, c].v;
					}
				}
				Module1.HC_MSet_Vertex_Parameters(key, 0, rows * columns, 2, parameters);
			}
			return new Mesh(key);
		}

		/// <summary>
		/// A 2 x 2 mesh: the unit square in the XY plane.
		/// </summary>
		public static Mesh InsertMesh()
		{
			var points = new Point3[,] { { new Point3(0, 0, 0), new Point3(1, 0, 0) }, { new Point3(0, 1, 0), new Point3(1, 1, 0) } };
			return InsertMesh(points, null);
		}

		public static NurbsCurve InsertNurbsCurve(int degree, Point3[] points, float[] weights, float[] knots, double start, double end)
		{
			return new NurbsCurve(Module1.HC_Insert_NURBS_Curve(degree, points.Length, ToArray(points), weights, knots, (float)start, (float)end));
		}

		/// <summary>
		/// A quadratic curve over three control points with a clamped knot vector.
		/// </summary>
		public static NurbsCurve InsertNurbsCurve()
		{
			Point3[] points = { new Point3(0, 0, 0), new Point3(1, 1, 0), new Point3(2, 0, 0) };
			return InsertNurbsCurve(2, points, new float[] { 1, 1, 1 }, new float[] { 0, 0, 0, 1, 1, 1 }, 0.0, 1.0);
		}

		/// <summary>
		/// points[u, v]; they are passed with u varying fastest.
		/// </summary>
		public static NurbsSurface InsertNurbsSurface(int uDegree, int vDegree, Point3[,] points, float[] weights, float[] uKnots, float[] vKnots)
		{
			int uCount = points.GetLength(0);
			int vCount = points.GetLength(1);
			var flat = new Point3[uCount * vCount];
			for (int v = 0; v < vCount; v++)
				for (int u = 0; u < uCount; u++)
					flat[v * uCount + u] = points[u, v];
			return InsertNurbsSurface(uDegree, vDegree, uCount, vCount, flat, weights, uKnots, vKnots);
		}

		public static NurbsSurface InsertNurbsSurface(int uDegree, int vDegree, int uCount, int vCount, Point3[] points, float[] weights, float[] uKnots, float[] vKnots)
		{
			return new NurbsSurface(Module1.HC_Insert_NURBS_Surface(uDegree, vDegree, uCount, vCount, ToArray(points), weights, uKnots, vKnots));
		}

		/// <summary>
		/// A bilinear patch over the unit square in the XY plane.
		/// </summary>
		public static NurbsSurface InsertNurbsSurface()
		{
			Point3[] points = { new Point3(0, 0, 0), new Point3(1, 0, 0), new Point3(0, 1, 0), new Point3(1, 1, 0) };
			float[] knots = { 0, 0, 1, 1 };
			return InsertNurbsSurface(1, 1, 2, 2, points, new float[] { 1, 1, 1, 1 }, knots, knots);
		}

		public static Polycylinder InsertPolycylinder(Point3[] points, float[] radii, string cap)
		{
			using (var capString = new StringPtr(cap))
				return new Polycylinder(Module1.HC_Insert_PolyCylinder(points.Length, ToArray(points), radii.Length, radii, capString.ToCharPointer()));
		}

		/// <summary>
		/// A unit polycylinder from the origin along +Z, both ends capped.
		/// </summary>
		public static Polycylinder InsertPolycylinder()
		{
			return InsertPolycylinder(new[] { Point3.Zero, new Point3(0, 0, 1) }, new float[] { 1 }, "both");
		}

		public static Polyline InsertPolyline(Point3[] points)
		{
			return new Polyline(Module1.HC_Insert_Polyline(points.Length, ToArray(points)));
		}

		/// <summary>
		/// The unit segment along +X.
		/// </summary>
		public static Polyline InsertPolyline()
		{
			return InsertPolyline(new[] { Point3.Zero, new Point3(1, 0, 0) });
		}

		public static Polygon InsertPolygon(Point3[] points)
		{
			return new Polygon(Module1.HC_Insert_Polygon(points.Length, ToArray(points)));
		}

		/// <summary>
		/// The unit right triangle in the XY plane.
		/// </summary>
		public static Polygon InsertPolygon()
		{
			return InsertPolygon(new[] { Point3.Zero, new Point3(1, 0, 0), new Point3(0, 1, 0) });
		}

		/// <summary>
		/// Tessellates the geometry into a new shell in the open segment.
		/// </summary>
		public static Shell InsertShell(Geometry geometry, string options)
		{
			using (var optionString = new StringPtr(options))
				return new Shell(Module1.HC_Generate_Shell_From_Geometry(geometry.KeyId, optionString.ToCharPointer()));
		}

		/// <summary>
		/// faces is the engine's face list (a count, then that many vertex indices, per face);
		/// normals and tcoords are optional (null), one per point. optimize only marks the faces
		/// as meant for later edits, which needs nothing here.
		/// </summary>
		public static Shell InsertShell(Point3[] points, int[] faces, Vector3[] normals, TCoord[] tcoords, bool optimize)
		{
			if (points == null)
				points = new Point3[0];
			if (faces == null)
				faces = new int[0];
			long key = Module1.HC_Insert_Shell(points.Length, ToArray(points), faces.Length, faces);
			if (normals != null && normals.Length > 0)
				Module1.HC_MSet_Vertex_Normals(key, 0, normals.Length, ToArray(normals));
			if (tcoords != null && tcoords.Length > 0)
				Module1.HC_MSet_Vertex_Parameters(key, 0, tcoords.Length, 2, ToArray(tcoords));
			return new Shell(key);
		}

		/// <summary>
		/// An empty shell.
		/// </summary>
		public static Shell InsertShell()
		{
			return InsertShell(null, null, null, null, false);
		}

		public static Sphere InsertSphere(Point3 center, double radius, Vector3 axis, Vector3 ortho)
		{
			return new Sphere(Module1.HC_Insert_Sphere(ToArray(center), (float)radius, ToArray(axis), ToArray(ortho)));
		}

		/// <summary>
		/// The poles on the Y axis, the seam towards +X.
		/// </summary>
		public static Sphere InsertSphere(Point3 center, double radius)
		{
			return InsertSphere(center, radius, new Vector3(0, 1, 0), new Vector3(1, 0, 0));
		}

		public static Sphere InsertSphere()
		{
			return InsertSphere(Point3.Zero, 1.0);
		}

		/// <summary>
		/// A cursor at the start of the open segment's last text; an empty text at the origin is
		/// inserted first when the segment has none.
		/// </summary>
		public static StringCursor InsertStringCursor()
		{
			var texts = FindContents(".", "text");
			long textKey = texts.Count > 0 ? texts[texts.Count - 1].Item2 : -1;
			if (textKey == -1)
				textKey = InsertText().KeyId;
			return new StringCursor(Module1.HC_Insert_String_Cursor(textKey, 0, 0));
		}

		public static Text InsertText(Point3 position, string text)
		{
			using (var textString = new StringPtr(text ?? string.Empty))
				return new Text(Module1.HC_Insert_Text(position.x, position.y, position.z, textString.ToCharPointer()));
		}

		/// <summary>
		/// An empty text at the origin.
		/// </summary>
		public static Text InsertText()
		{
			return InsertText(Point3.Zero, string.Empty);
		}

		/// <summary>
		/// Inserts a default item of the named engine type ("shell", "circular arc", ...).
		/// </summary>
		public static Geometry Insert(string type)
		{
			switch (type == null ? null : type.Trim().ToLowerInvariant())
			{
				case "line": return InsertLine();
				case "marker": return InsertMarker();
				case "polyline": return InsertPolyline();
				case "polygon": return InsertPolygon();
				case "circle": return InsertCircle();
				case "circular arc": return InsertCircularArc();
				case "circular chord": return InsertCircularChord();
				case "circular wedge": return InsertCircularWedge();
				case "ellipse": return InsertEllipse();
				case "elliptical arc": return InsertEllipticalArc();
				case "cylinder": return InsertCylinder();
				case "polycylinder": return InsertPolycylinder();
				case "sphere": return InsertSphere();
				case "shell": return InsertShell();
				case "mesh": return InsertMesh();
				case "grid": return InsertGrid();
				case "image": return InsertImage();
				case "text": return InsertText();
				case "string cursor": return InsertStringCursor();
				case "nurbs curve": return InsertNurbsCurve();
				case "nurbs surface": return InsertNurbsSurface();
				case "cutting plane": return InsertCuttingPlane();
				case "cutting section": return InsertCuttingSection();
				case "distant light": return InsertDistantLight();
				case "local light": return InsertLocalLight();
				case "spot light": return InsertSpotLight();
				default: throw new ArgumentException("Not a geometry type: " + type, nameof(type));
			}
		}

		public static DistantLight InsertDistantLight(Vector3 direction)
		{
			return new DistantLight(Module1.HC_Insert_Distant_Light(direction.x, direction.y, direction.z));
		}

		/// <summary>
		/// Light shining along -Z.
		/// </summary>
		public static DistantLight InsertDistantLight()
		{
			return InsertDistantLight(new Vector3(0, 0, -1));
		}

		public static LocalLight InsertLocalLight(Point3 position)
		{
			return new LocalLight(Module1.HC_Insert_Local_Light(position.x, position.y, position.z));
		}

		public static LocalLight InsertLocalLight()
		{
			return InsertLocalLight(Point3.Zero);
		}

		public static SpotLight InsertSpotLight(Point3 position, Point3 target, string options)
		{
			using (var optionString = new StringPtr(options))
				return new SpotLight(Module1.HC_Insert_Spot_Light(ToArray(position), ToArray(target), optionString.ToCharPointer()));
		}

		/// <summary>
		/// A spot light at (0, 0, 1) aimed at the origin, engine default options.
		/// </summary>
		public static SpotLight InsertSpotLight()
		{
			return InsertSpotLight(new Point3(0, 0, 1), Point3.Zero, null);
		}

		#endregion inserts into the open segment

		#region overridables

		/// <summary>
		/// The base reads the points of a polyline, polygon, polycylinder or mesh (row by row);
		/// other kinds have none here.
		/// </summary>
		protected virtual Point3[] GetPointArray()
		{
			float[] points;
			switch (KeyType)
			{
				case "polyline":
					Module1.HC_Show_Polyline(_key, out points);
					return ToPoints(points);
				case "polygon":
					Module1.HC_Show_Polygon(_key, out points);
					return ToPoints(points);
				case "polycylinder":
					float[] radii;
					string capping;
					Module1.HC_Show_PolyCylinder(_key, out points, out radii, out capping);
					return ToPoints(points);
				case "mesh":
					int rows, columns;
					Module1.HC_Show_Mesh(_key, out rows, out columns, out points);
					return ToPoints(points);
				default:
					return new Point3[0];
			}
		}

		/// <summary>
		/// The base replaces the points of a polyline or polygon (null clears them) or of a
		/// polycylinder (null keeps them, since it cannot have none).
		/// </summary>
		protected virtual unsafe void SetPointArray(Point3[] points)
		{
			float[] data = ToArray(points ?? new Point3[0]);
			int count = points == null ? 0 : points.Length;
			switch (KeyType)
			{
				case "polyline":
					Module1.HC_Edit_Polyline(_key, count, data);
					break;
				case "polygon":
					Module1.HC_Edit_Polygon(_key, count, data);
					break;
				case "polycylinder":
					if (count == 0)
						break;
					using (var capping = new StringPtr(null))
					{
						fixed (float* p = data)
							Module1.HC_Edit_PolyCylinder(_key, count, (nint)p, 0, 0, capping.ToCharPointer());
					}
					break;
				default:
					Debug.Assert(false, "no point array for " + KeyType);
					break;
			}
		}

		public virtual Point3[] GetVertexBuffer()
		{
			return GetPointArray();
		}

		/// <summary>
		/// The base writes nothing.
		/// </summary>
		public virtual void Serialize(System.IO.BinaryWriter bw, int chunkSizeInBytes)
		{
		}

		/// <summary>
		/// The base reads nothing.
		/// </summary>
		public virtual void Deserialize(System.IO.BinaryReader br, int ver, int chunkSizeInBytes)
		{
		}

		#endregion overridables

		#region conversions

		internal static float[] ToArray(Point3 p)
		{
			return new[] { p.x, p.y, p.z };
		}

		internal static float[] ToArray(Vector3 v)
		{
			return new[] { v.x, v.y, v.z };
		}

		internal static float[] ToArray(Point3[] points)
		{
			var data = new float[points.Length * 3];
			for (int i = 0; i < points.Length; i++)
			{
				data[i * 3] = points[i].x;
				data[i * 3 + 1] = points[i].y;
				data[i * 3 + 2] = points[i].z;
			}
			return data;
		}

		internal static float[] ToArray(Vector3[] vectors)
		{
			var data = new float[vectors.Length * 3];
			for (int i = 0; i < vectors.Length; i++)
			{
				data[i * 3] = vectors[i].x;
				data[i * 3 + 1] = vectors[i].y;
				data[i * 3 + 2] = vectors[i].z;
			}
			return data;
		}

		internal static float[] ToArray(TCoord[] tcoords)
		{
			var data = new float[tcoords.Length * 2];
			for (int i = 0; i < tcoords.Length; i++)
			{
				data[i * 2] = tcoords[i].u;
				data[i * 2 + 1] = tcoords[i].v;
			}
			return data;
		}

		internal static Point3[] ToPoints(float[] data)
		{
			if (data == null)
				return new Point3[0];
			var points = new Point3[data.Length / 3];
			for (int i = 0; i < points.Length; i++)
				points[i] = new Point3(data[i * 3], data[i * 3 + 1], data[i * 3 + 2]);
			return points;
		}

		internal static Vector3[] ToVectors(float[] data)
		{
			if (data == null)
				return new Vector3[0];
			var vectors = new Vector3[data.Length / 3];
			for (int i = 0; i < vectors.Length; i++)
				vectors[i] = new Vector3(data[i * 3], data[i * 3 + 1], data[i * 3 + 2]);
			return vectors;
		}

		private static byte ToByte(float channel)
		{
			return (byte)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f);
		}

		#endregion conversions

		#region private variables

		private const int ConeStrips = 32;

		#endregion private variables
	}
}

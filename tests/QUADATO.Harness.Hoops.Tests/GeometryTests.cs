/*
 * Exercises the geometry wrappers: each test inserts items into a fresh segment, edits them
 * through properties or the set_/get_ accessors, and reads them back through the wrapper or
 * straight through Module1 queries. Serialization is checked by RoundTrip. It writes a source with
 * Bytes, reads that stream into an empty item of the same kind, and then requires every byte to be
 * consumed and the rewrite to be identical. Png and Chunk build a small PNG in memory so image
 * loading needs no fixture file. The static Quad and QuadFaces arrays are only read, so tests do
 * not affect each other.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;
using QUADATO.Harness.MathLib.Styling;

public class GeometryTests
{
	/// <summary>
	/// The GUID in "N" form gives every test its own top-level segment, so geometry and image
	/// counts see only that test's items.
	/// </summary>
	static Segment NewSeg() => new Segment("/t_" + Guid.NewGuid().ToString("N"));
	static Point3 P(float x, float y, float z) => new Point3(x, y, z);
	/// <summary>
	/// Compares by the length of the difference vector against 1e-4, so float rounding in stored
	/// coordinates does not fail a check, and the message shows both points.
	/// </summary>
	static void Near(Point3 a, Point3 b) => Assert.True((a - b).ToVector3().Length() < 1e-4f, $"{a} != {b}");
	/// <summary>
	/// Lengths are checked first so the loop never indexes past the end of b.
	/// </summary>
	static void Near(Point3[] a, Point3[] b) { Assert.Equal(a.Length, b.Length); for (int i = 0; i < a.Length; i++) Near(a[i], b[i]); }
	/// <summary>
	/// Vectors are compared as points so they use the same tolerance.
	/// </summary>
	static void Near(Vector3 a, Vector3 b) => Near(P(a.x, a.y, a.z), P(b.x, b.y, b.z));

	/// <summary>
	/// Disposing the writer flushes it and closes the MemoryStream, and ToArray still returns the
	/// buffer afterwards; chunk is passed straight to Serialize.
	/// </summary>
	static byte[] Bytes(Geometry g, int chunk = 0)
	{
		var ms = new MemoryStream();
		using (var bw = new BinaryWriter(ms)) g.Serialize(bw, chunk);
		return ms.ToArray();
	}

	// Serializes source, reads it into target, checks all bytes were read and target writes the same.
	static void RoundTrip(Geometry source, Geometry target, int chunk = 0)
	{
		byte[] data = Bytes(source, chunk);
		var br = new BinaryReader(new MemoryStream(data));
		target.Deserialize(br, 1, chunk);
		// A final position equal to the data length proves Deserialize read exactly what Serialize
		// wrote, no more and no less.
		Assert.Equal(data.Length, br.BaseStream.Position);
		// Byte equality of the rewrite catches fields that are read but not kept.
		Assert.Equal(data, Bytes(target, chunk));
	}

	/// <summary>
	/// A unit square in the z = 0 plane, counter-clockwise seen from +z.
	/// </summary>
	static readonly Point3[] Quad = { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0), P(0, 1, 0) };
	/// <summary>
	/// Face list in count-then-indices form: triangles 0-1-2 and 0-2-3 split the square along the
	/// diagonal 0–2, which is why the shell test expects 2 faces and 5 edges (four sides plus the
	/// shared diagonal).
	/// </summary>
	static readonly int[] QuadFaces = { 3, 0, 1, 2, 3, 0, 2, 3 };

	[Fact]
	public void PointGeometry_InsertReadEdit()
	{
		var seg = NewSeg();
		var line = seg.InsertLine(P(0, 0, 0), P(1, 2, 3));
		Near(line.End, P(1, 2, 3));
		line.Start = P(-1, 0, 0);
		Near(line.PointArray, new[] { P(-1, 0, 0), P(1, 2, 3) });
		var marker = seg.InsertMarker(P(1, 1, 1));
		marker.Position = P(2, 2, 2);
		Near(marker.Position, P(2, 2, 2));
		var pl = seg.InsertPolyline(new[] { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0) });
		Near(pl.PointArray[2], P(1, 1, 0));
		// Assigning a longer array grows the polyline from 3 to 4 points.
		pl.PointArray = Quad;
		Assert.Equal(4, pl.PointCount);
		var pg = seg.InsertPolygon(Quad);
		// A shorter array shrinks the polygon from 4 to 3 points.
		pg.PointArray = Quad.Take(3).ToArray();
		Near(pg.PointArray, Quad.Take(3).ToArray());
		// Editing changes items in place, so the segment still holds only the line, marker,
		// polyline and polygon.
		Assert.Equal(4, seg.GeometryCount);
	}

	[Fact]
	public void FlatGeometry_ThreePoints()
	{
		var seg = NewSeg();
		Point3[] pts = { P(1, 0, 0), P(0, 1, 0), P(-1, 0, 0) };
		// All four kinds take the same three points on the unit circle in the z = 0 plane.
		FlatGeometry[] flats = { seg.InsertCircle(pts[0], pts[1], pts[2]), seg.InsertCircularArc(pts[0], pts[1], pts[2]), seg.InsertCircularChord(pts[0], pts[1], pts[2]), seg.InsertCircularWedge(pts[0], pts[1], pts[2]) };
		foreach (var f in flats)
		{
			Near(f.PointArray, pts);
			// The normal follows from the points: (p1 − p0) × (p2 − p0) = (−1,1,0) × (−2,0,0) =
			// (0,0,2), normalised to +z.
			Near(f.Normal, new Vector3(0, 0, 1));
			f.PointArray = new[] { P(0, 0, 1), P(0, 1, 0), P(0, 0, -1) };
			// After the edit, (0,1,−1) × (0,0,−2) = (−2,0,0), so the normal must follow the new
			// points to −x.
			Near(f.Normal, new Vector3(-1, 0, 0));
		}
		var ell = seg.InsertEllipse(P(0, 0, 0), P(2, 0, 0), P(0, 1, 0));
		Near(ell.PointArray, new[] { P(0, 0, 0), P(2, 0, 0), P(0, 1, 0) });
		var arc = seg.InsertEllipticalArc(P(0, 0, 0), P(2, 0, 0), P(0, 1, 0), 0f, 0.5f);
		arc.PointArray = new[] { P(1, 1, 1), P(3, 1, 1), P(1, 2, 1) };
		Near(arc.PointArray[1], P(3, 1, 1));
		// Circle given by centre and radius 2.
		var circle = seg.InsertCircle(P(5, 0, 0), 2.0);
		circle.Center = P(6, 0, 0);
		// Moving the centre must keep the radius: every defining point stays 2 from (6,0,0),
		// checked to 3 decimals.
		Assert.All(circle.PointArray, p => Assert.Equal(2f, (p - P(6, 0, 0)).ToVector3().Length(), 3));
	}

	[Fact]
	public void Cylinders_InsertReadEdit()
	{
		var seg = NewSeg();
		var cyl = seg.InsertCylinder(P(0, 0, 0), P(0, 0, 2), 0.5f, "none");
		Assert.Equal("none", cyl.Cap);
		// Changing Center2 must leave Center1 where it was.
		cyl.Center2 = P(0, 0, 3);
		cyl.Cap = "both";
		Near(cyl.Center1, P(0, 0, 0));
		Near(cyl.Center2, P(0, 0, 3));
		Assert.Equal("both", cyl.Cap);
		// One radius per point, with a capping string.
		var pc = seg.InsertPolycylinder(new[] { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0) }, new float[] { 0.1f, 0.2f, 0.3f }, "first");
		Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, pc.RadiusArray);
		pc.RadiusArray = new[] { 1f, 2f, 3f };
		pc.Capping = "second";
		// Setting the points after the radii and capping must keep both of them.
		pc.PointArray = new[] { P(0, 0, 0), P(0, 0, 1), P(0, 0, 2) };
		Assert.Equal(new[] { 1f, 2f, 3f }, pc.RadiusArray);
		Assert.Equal("second", pc.Capping);
		Near(pc.PointArray[2], P(0, 0, 2));
	}

	[Fact]
	public void LightsAndText_InsertReadEdit()
	{
		var seg = NewSeg();
		var dl = seg.InsertDistantLight(new Vector3(1, 0, 0));
		dl.Direction = new Vector3(0, 1, 0);
		Near(dl.Direction, new Vector3(0, 1, 0));
		var ll = seg.InsertLocalLight(P(1, 2, 3));
		Near(ll.Position, P(1, 2, 3));
		ll.Position = P(3, 2, 1);
		Near(ll.Position, P(3, 2, 1));
		var sl = seg.InsertSpotLight(P(0, 0, 5), P(0, 0, 0), "illumination cone = 30");
		sl.Target = P(1, 0, 0);
		Near(sl.Position, P(0, 0, 5));
		Near(sl.Target, P(1, 0, 0));
		// Only checks that the cone value survives in Options, not the exact text.
		Assert.Contains("30", sl.Options);
		var text = seg.InsertText(P(1, 1, 0), "hello");
		Assert.Equal("hello", text.TextField);
		text.TextField = "world";
		text.Position = P(2, 2, 0);
		Assert.Equal("world", text.TextField);
		Near(text.Position, P(2, 2, 0));
	}

	[Fact]
	public void OtherKinds_InsertDefaults()
	{
		var seg = NewSeg();
		// These inserts use default or minimal arguments and only have to succeed.
		seg.InsertSphere(P(0, 0, 0), 2.0);
		seg.InsertGrid();
		seg.InsertNurbsCurve();
		seg.InsertNurbsSurface();
		seg.InsertCuttingPlane();
		seg.InsertCuttingSection();
		seg.InsertStringCursor();
		var cone = seg.InsertCone(P(0, 0, 5), 1f, 2f);
		Assert.True(cone.FaceCount > 0);
		// Every vertex is expected between z 5 and 7, within 1e-3.
		Assert.True(cone.VertexArray.All(p => p.z >= 5f - 1e-3f && p.z <= 7f + 1e-3f));
		var outline = seg.InsertRectangle(new Rect(0, 2, 0, 1), true);
		// Five points because the closed outline repeats its first point; index 2 is the corner at
		// x 2, y 1.
		Assert.Equal(5, outline.PointArray.Length);
		Near(outline.PointArray[2], P(2, 1, 0));
		string[] types = { "line", "marker", "polyline", "polygon", "circle", "circular arc", "circular chord", "circular wedge", "ellipse", "elliptical arc", "cylinder", "polycylinder", "sphere", "shell", "mesh", "grid", "image", "text", "string cursor", "nurbs curve", "nurbs surface", "cutting plane", "cutting section", "distant light", "local light", "spot light" };
		var kinds = NewSeg();
		foreach (var t in types)
			Assert.Equal(t.Replace(" ", ""), kinds.InsertGeometry(t).GetType().Name.ToLowerInvariant());
		Assert.Equal(types.Length, kinds.GeometryCount); // the string cursor took the text before it
		// An unknown type name must raise ArgumentException.
		Assert.Throws<ArgumentException>(() => kinds.InsertGeometry("teapot"));
	}

	[Fact]
	public void Shell_ArraysCountsNormalsColours()
	{
		var seg = NewSeg();
		// No normals are given; one texture coordinate per vertex.
		var shell = seg.InsertShell(Quad, QuadFaces, null, new[] { new TCoord(0, 0), new TCoord(1, 0), new TCoord(1, 1), new TCoord(0, 1) }, false);
		Near(shell.VertexArray, Quad);
		// Reading 8 entries from offset 0 returns the whole face list unchanged.
		Assert.Equal(QuadFaces, shell.get_FaceArray(0, 8));
		Assert.Equal(2, shell.FaceCount);
		Assert.Equal(5, shell.EdgeCount);
		// Vertex 2 carries texture coordinate (1,1), so its v is 1.
		Assert.Equal(1f, shell.get_TexCoordArray(2, 1)[0].v);
		shell.set_Vertex(3, P(0, 2, 0));
		Near(shell.get_Vertex(3), P(0, 2, 0));
		// Face 0 (0-1-2) does not use vertex 3, so its net normal stays +z after the move.
		Near(shell.get_NetNormal(0), new Vector3(0, 0, 1));
		shell.set_Normal(1, new Vector3(1, 0, 0));
		Near(shell.get_NormalArray(1, 1)[0], new Vector3(1, 0, 0));
		// Only vertex 1 got an explicit normal, so vertex 0 reports an invalid one: explicit
		// normals and net normals are kept apart.
		Assert.False(shell.get_NormalArray(0, 1)[0].IsValid());
		shell.FaceNormalArray = new[] { new Vector3(0, 0, -1), new Vector3(0, 0, -1) };
		// An explicit face normal is what the net face normal returns.
		Near(shell.NetFaceNormalArray[1], new Vector3(0, 0, -1));
		// Assigning Vector3.Invalid unsets a single face normal.
		shell.set_FaceNormal(0, Vector3.Invalid);
		Assert.False(shell.FaceNormalArray[0].IsValid());
		// One quad face replaces both triangles, so there is no diagonal and 4 edges remain.
		shell.FaceArray = new[] { 4, 0, 1, 2, 3 };
		Assert.Equal(1, shell.FaceCount);
		Assert.Equal(4, shell.EdgeCount);
		shell.set_VertexColorString(0, "red");
		shell.set_FaceColorString(0, "blue");
		// An edge is named by its two vertex indices, here 0 and 1.
		shell.set_EdgeColorString(0, 1, "green");
		Assert.Equal("red", ElementColor(shell, () => Module1.HC_Open_Vertex(0), Module1.HC_Close_Vertex));
		Assert.Equal("blue", ElementColor(shell, () => Module1.HC_Open_Face(0), Module1.HC_Close_Face));
		Assert.Equal("green", ElementColor(shell, () => Module1.HC_Open_Edge(0, 1), Module1.HC_Close_Edge));
		// Passing null unsets the vertex colour, so the query returns null.
		shell.set_VertexColorString(0, null);
		Assert.Null(ElementColor(shell, () => Module1.HC_Open_Vertex(0), Module1.HC_Close_Vertex));
		shell.VertexArray = Quad.Take(3).ToArray(); // a shorter array replaces the whole list
		Near(shell.VertexArray, Quad.Take(3).ToArray());
	}

	/// <summary>
	/// Opens the shell, then the element through open, reads its colour, and closes in reverse
	/// order so the open nesting is balanced before the next query.
	/// </summary>
	static string ElementColor(Shell shell, Action open, Action close)
	{
		Module1.HC_Open_Geometry(shell.KeyId);
		open();
		Module1.HC_Show_Color(out string color);
		close();
		Module1.HC_Close_Geometry();
		return color;
	}

	[Fact]
	public void Mesh_ShellFromGeometry_Lod_ShowNormals()
	{
		var seg = NewSeg();
		// A 2×2 mesh whose corner at row 1, column 1 is raised to z 1.
		var mesh = seg.InsertMesh(new[,] { { P(0, 0, 0), P(1, 0, 0) }, { P(0, 1, 0), P(1, 1, 1) } }, null);
		var copy = seg.InsertMesh();
		RoundTrip(mesh, copy);
		// The vertex buffer is row-major, so index 3 is row 1, column 1, the raised corner.
		Near(copy.GetVertexBuffer()[3], P(1, 1, 1));
		// A shell is built from a default sphere with an empty option string.
		var shell = seg.InsertShell(seg.InsertSphere(), "");
		Assert.True(shell.FaceCount > 0);
		// The NURBS net is given u fastest: face 0 is the unit cell at the origin.
		var sheet = seg.InsertShell(seg.InsertNurbsSurface(1, 1, new[,] { { P(0, 0, 0), P(0, 1, 0) }, { P(1, 0, 0), P(1, 1, 0) }, { P(2, 0, 0), P(2, 1, 0) } }, null, null, null), "");
		// Offset 1 skips face 0's count entry, so the four indices map back to the corners of the
		// cell at the origin.
		Near(sheet.get_FaceArray(1, 4).Select(i => sheet.VertexArray[i]).ToArray(), new[] { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0), P(0, 1, 0) });
		// A new level of detail starts with no faces.
		var lod = (Shell)shell.InsertLOD(1, "shell");
		Assert.Equal(0, lod.FaceCount);
		var normals = NewSeg();
		var quad = normals.InsertShell(Quad, QuadFaces, null, null, false);
		// Length 0 adds no normal lines.
		quad.ShowNormals(0f);
		Assert.Equal(1, normals.GeometryCount);
		quad.ShowNormals(0.5f);
		// Length 0.5 adds one line per vertex: four lines plus the shell make 5 items.
		Assert.Equal(5, normals.GeometryCount);
		// The first line runs from vertex 0 along its +z normal: (0,0,0) + 0.5 · (0,0,1) =
		// (0,0,0.5).
		Near(normals.Geometries.OfType<Line>().First().End, P(0, 0, 0.5f));
	}

	[Fact]
	public void RoundTrip_PointAndFlatGeometry()
	{
		var seg = NewSeg();
		// Each pair writes a populated item and reads it into an empty item of the same kind
		// inserted with defaults.
		RoundTrip(seg.InsertLine(P(1, 2, 3), P(4, 5, 6)), seg.InsertLine());
		RoundTrip(seg.InsertMarker(P(1, 2, 3)), seg.InsertMarker());
		RoundTrip(seg.InsertPolyline(Quad), seg.InsertPolyline());
		RoundTrip(seg.InsertPolygon(Quad), seg.InsertPolygon());
		Point3[] t = { P(2, 0, 0), P(0, 2, 0), P(-2, 0, 0) };
		RoundTrip(seg.InsertCircle(t[0], t[1], t[2]), seg.InsertCircle());
		RoundTrip(seg.InsertCircularArc(t[0], t[1], t[2]), seg.InsertCircularArc());
		RoundTrip(seg.InsertCircularChord(t[0], t[1], t[2]), seg.InsertCircularChord());
		RoundTrip(seg.InsertCircularWedge(t[0], t[1], t[2]), seg.InsertCircularWedge());
		RoundTrip(seg.InsertEllipse(P(1, 1, 1), P(3, 1, 1), P(1, 2, 1)), seg.InsertEllipse());
		RoundTrip(seg.InsertEllipticalArc(P(1, 1, 1), P(3, 1, 1), P(1, 2, 1), 0.25f, 0.75f), seg.InsertEllipticalArc());
	}

	[Fact]
	public void RoundTrip_LightsAndText()
	{
		var seg = NewSeg();
		RoundTrip(seg.InsertDistantLight(new Vector3(1, 0, 0)), seg.InsertDistantLight());
		RoundTrip(seg.InsertLocalLight(P(1, 2, 3)), seg.InsertLocalLight());
		// Null options must survive the round trip as well.
		RoundTrip(seg.InsertSpotLight(P(1, 2, 3), P(0, 0, 0), null), seg.InsertSpotLight());
		RoundTrip(seg.InsertText(P(1, 2, 3), "label"), seg.InsertText());
	}

	[Fact]
	public void RoundTrip_CylinderAndPolycylinder()
	{
		var seg = NewSeg();
		RoundTrip(seg.InsertCylinder(P(1, 2, 3), P(4, 5, 6), 0.25f, "first"), seg.InsertCylinder());
		RoundTrip(seg.InsertPolycylinder(new[] { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0) }, new[] { 0.1f, 0.2f, 0.3f }, "none"), seg.InsertPolycylinder());
	}

	[Fact]
	public void RoundTrip_ShellWithLodAndMesh()
	{
		var seg = NewSeg();
		var cone = seg.InsertCone(P(0, 0, 0), 1f, 1f);
		var src = seg.InsertShell(Quad, QuadFaces, Enumerable.Repeat(new Vector3(0, 0, 1), 4).ToArray(), new[] { new TCoord(0, 0), new TCoord(1, 0), new TCoord(1, 1), new TCoord(0, 1) }, false);
		// A level with one quad face, so the serialized form has to carry a level of detail too.
		var lod = (Shell)src.InsertLOD(1, "shell");
		lod.VertexArray = Quad;
		lod.FaceArray = new[] { 4, 0, 1, 2, 3 };
		// The cone's bytes read back into a plain shell and rewrite identically.
		RoundTrip(cone, NewSeg().InsertShell(), 0);
		// Runs once with chunk 0 and once with chunk 40; both must give the same shell.
		foreach (int chunk in new[] { 0, 40 })
		{
			var target = NewSeg().InsertShell();
			RoundTrip(src, target, chunk);
			Near(target.VertexArray, Quad);
			Near(target.get_NormalArray(0, 1)[0], new Vector3(0, 0, 1));
			// A level count of 1 shows the level of detail survived the trip.
			Module1.HC_Show_Geometry_LOD_Count(target.KeyId, out int levels);
			Assert.Equal(1, levels);
		}
		var tc = new[,] { { new TCoord(0, 0), new TCoord(1, 0) }, { new TCoord(0, 1), new TCoord(1, 1) } };
		RoundTrip(seg.InsertMesh(new[,] { { P(0, 0, 0), P(1, 0, 0) }, { P(0, 1, 0), P(1, 1, 1) } }, tc), seg.InsertMesh());
	}

	[Fact]
	public void Images_FromFilePixelsAndSize()
	{
		var seg = NewSeg();
		// A unique temporary file, deleted in the finally block even if an assertion fails.
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
		// A 2×1 RGBA image: one red pixel and one blue pixel, both opaque.
		File.WriteAllBytes(file, Png(2, 1, new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 }));
		try
		{
			Assert.Equal("photo", seg.InsertImage("photo", P(0, 0, 0), file).Name);
			// Without a name argument the image has a null Name.
			Assert.Null(seg.InsertImage(file).Name);
		}
		finally { File.Delete(file); }
		var pixels = new FlexColor[2, 3];
		for (int r = 0; r < 2; r++)
			for (int c = 0; c < 3; c++)
				pixels[r, c] = new FlexColor(r, c / 2f, 0);
		var img = seg.InsertImage("pix", P(0, 0, 0), pixels);
		Module1.HC_Show_Image(img.KeyId, out _, out _, out _, out _, out int w, out int h, out byte[] data);
		// Three columns and two rows give width 3 and height 2.
		Assert.Equal((3, 2), (w, h));
		// Byte 16 starts pixel 4, which in a row-major image 3 wide is row 1, column 1: (1, 0.5,
		// 0) becomes 255, 128 (0.5 · 255 = 127.5 rounded), 0, with alpha 255.
		Assert.Equal(new byte[] { 255, 128, 0, 255 }, data.Skip(4 * 4).Take(4).ToArray());
		Assert.Equal("blank", seg.InsertImage("blank", P(0, 0, 0), 4, 4).Name);
		// Four images: "photo", the unnamed one, "pix" and "blank".
		Assert.Equal(4, seg.Images.Count);
		// A path that does not exist must raise FileNotFoundException.
		Assert.Throws<FileNotFoundException>(() => seg.InsertImage("missing.png"));
	}

	/// <summary>
	/// Writes the PNG signature, an IHDR header, a single IDAT with all rows zlib-compressed, and
	/// an empty IEND.
	/// </summary>
	static byte[] Png(int w, int h, byte[] rgba)
	{
		var ms = new MemoryStream();
		ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		var ihdr = new byte[13];
		BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
		BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
		ihdr[8] = 8; ihdr[9] = 6; // 8 bits, RGBA
		Chunk(ms, "IHDR", ihdr);
		var raw = new MemoryStream();
		// leaveOpen keeps raw usable after the zlib stream is disposed, and disposing is what
		// writes the end of the compressed data.
		using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			for (int y = 0; y < h; y++) { z.WriteByte(0); z.Write(rgba, y * w * 4, w * 4); }
		Chunk(ms, "IDAT", raw.ToArray());
		Chunk(ms, "IEND", new byte[0]);
		return ms.ToArray();
	}

	/// <summary>
	/// Writes the big-endian length of the data alone, then the type and data, then a CRC over type
	/// and data, as PNG requires.
	/// </summary>
	static void Chunk(Stream s, string type, byte[] data)
	{
		var buf = new byte[4];
		BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
		s.Write(buf);
		byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		s.Write(body);
		// Bitwise CRC-32: start with all ones, process each byte bit by bit with the reflected
		// polynomial, and invert the result at the end.
		uint crc = 0xFFFFFFFF;
		foreach (byte b in body)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
		}
		BinaryPrimitives.WriteUInt32BigEndian(buf, ~crc);
		s.Write(buf);
	}

	[Fact]
	public void TexturesGlyphsLineStyles()
	{
		var seg = NewSeg();
		// A unique image name keeps the texture source from clashing with other tests.
		var img = seg.InsertImage("tex_" + Guid.NewGuid().ToString("N"), P(0, 0, 0), 2, 2);
		var local = seg.InsertTexture(img, "tiling=repeat");
		Assert.True(local.IsLocal());
		Module1.HC_QShow_Local_Texture(new StringPtr(seg.Path), new StringPtr(local.Name), out string def);
		// The local texture definition is the image name as source, followed by the given options.
		Assert.Equal($"source={img.Name}, tiling=repeat", def);
		local.Delete();
		Module1.HC_QShow_Local_Texture(new StringPtr(seg.Path), new StringPtr(local.Name), out def);
		// After Delete the local definition is gone, so the query returns null.
		Assert.Null(def);
		// A texture built from only the image is global, and its definition carries only the
		// source.
		var global = new Texture(img);
		Module1.HC_Show_Texture(new StringPtr(global.Name), out def);
		Assert.Equal("source=" + img.Name, def);
		// The global texture is deleted so it does not outlive the test.
		global.Delete();
		var glyph = seg.InsertGlyph(new sbyte[] { 3, 0, 0, 1, 1 });
		// A glyph inserted without a name gets a generated 32-character name.
		Assert.Equal(32, glyph.Name.Length);
		Module1.HC_QShow_Glyph(new StringPtr(seg.Path), new StringPtr(glyph.Name), out sbyte[] gdata);
		Assert.Equal(new sbyte[] { 3, 0, 0, 1, 1 }, gdata);
		Assert.Equal("arrow", seg.InsertGlyph("arrow", new sbyte[] { 1 }).Name);
		glyph.Delete();
		Module1.HC_QShow_Glyph(new StringPtr(seg.Path), new StringPtr(glyph.Name), out gdata);
		Assert.Null(gdata);
		// The line style definition must read back exactly.
		var style = seg.InsertLineStyle("dots", "1 pixel, 3 blank");
		Module1.HC_QShow_Line_Style(new StringPtr(seg.Path), new StringPtr("dots"), out def);
		Assert.Equal("1 pixel, 3 blank", def);
		style.Delete();
	}

	[Fact]
	public void IncludesAndStyles()
	{
		var seg = NewSeg();
		var lib = NewSeg();
		lib.InsertLine(P(0, 0, 0), P(4, 5, 6));
		var inc = seg.InsertInclude(lib);
		Assert.NotEqual(-1, inc.KeyId);
		// The bounding box reaches (4,5,6) only through the included line.
		Near(seg.BoundingBoxLocal.Max, P(4, 5, 6));
		var look = NewSeg();
		var style = seg.InsertStyle(look);
		Assert.NotEqual(-1, style.KeyId);
		// Includes and style references are not counted as geometry.
		Assert.Equal(0, seg.GeometryCount);
	}

	[Fact]
	public void LabelsAndMeasures()
	{
		var seg = NewSeg();
		FlexColor red = new FlexColor(1, 0, 0), white = new FlexColor(1, 1, 1), blue = new FlexColor(0, 0, 1);
		var label = seg.InsertLabel("note", P(1, 1, 0), P(0, 0, 0), new FlexFont("courier", 12), red, white, blue, true, true);
		// The label is its own child segment of seg.
		var ls = new Segment(label.KeyId);
		Assert.Equal(seg.KeyId, ls.Parent.KeyId);
		Assert.Equal("note", ls.Geometries.OfType<Text>().Single().TextField);
		// With both flags true the label has three lines, while the plain label below, with both
		// false, has one.
		Assert.Equal(3, ls.Geometries.OfType<Line>().Count());
		Assert.Equal(red, ls.TextColor);
		Assert.Equal(white, ls.WindowColor);
		Assert.Equal(blue, ls.LineColor);
		Assert.Contains("courier", ls.TextFont);
		Assert.Contains("depth range", ls.RenderingOptions);
		// Passing null for the window colour is accepted.
		var plain = new Segment(seg.InsertLabel("x", P(1, 0, 0), P(0, 0, 0), FlexFont.Default, red, null, blue, false, false).KeyId);
		Assert.Single(plain.Geometries.OfType<Line>());
		Assert.Null(plain.RenderingOptions);
		Assert.Equal(0, new Segment(seg.InsertLabel().KeyId).GeometryCount);
		// An empty name gets a "measure_" prefix, and the distance from (0,0,0) to (3,4,0) is
		// √(9+16) = 5.
		var measure = new Segment(seg.InsertMeasure("", P(0, 0, 0), P(3, 4, 0), FlexFont.Default).KeyId);
		Assert.StartsWith("measure_", measure.Name);
		Assert.Equal("5", measure.Geometries.OfType<Text>().Single().TextField);
		Assert.Equal(0, new Segment(seg.InsertMeasure().KeyId).GeometryCount);
		// Five child segments: three labels and two measures.
		Assert.Equal(5, seg.Children.Count());
	}

	[Fact]
	public void WrongKind_GivesMinusOne()
	{
		var seg = NewSeg();
		long lineKey = seg.InsertLine().KeyId;
		// Wrapping a key of the wrong kind gives KeyId −1 instead of throwing.
		Assert.Equal(-1, new Circle(lineKey).KeyId);
		Assert.Equal(-1, new Shell(lineKey).KeyId);
		Assert.Equal(-1, new Image(lineKey).KeyId);
		Assert.Equal(-1, new FlatGeometry(seg.InsertSphere().KeyId).KeyId);
		Assert.Equal(-1, new Polyline(seg.KeyId).KeyId);
		Assert.Equal(-1, new Include(lineKey).KeyId);
		Assert.Equal(-1, new Style(seg.InsertInclude(NewSeg()).KeyId).KeyId);
		// The base PointGeometry wrapper accepts a line key.
		Assert.Equal(lineKey, new PointGeometry(lineKey).KeyId);
	}

	[Fact]
	public void NullArray_Clears()
	{
		var seg = NewSeg();
		var shell = seg.InsertShell(Quad, QuadFaces, Enumerable.Repeat(new Vector3(0, 0, 1), 4).ToArray(), null, false);
		// Assigning null clears each array: normals become invalid, texture coordinates NaN, faces
		// zero and vertices empty.
		shell.NormalArray = null;
		Assert.DoesNotContain(shell.get_NormalArray(0, 4), n => n.IsValid());
		shell.TexCoordArray = new[] { new TCoord(1, 1) };
		shell.TexCoordArray = null;
		Assert.True(float.IsNaN(shell.get_TexCoordArray(0, 1)[0].u));
		shell.FaceArray = null;
		Assert.Equal(0, shell.FaceCount);
		shell.VertexArray = null;
		Assert.Empty(shell.VertexArray);
		var pl = seg.InsertPolyline(Quad);
		pl.PointArray = null;
		Assert.Empty(pl.PointArray);
	}

	[Fact]
	public void ChunkedShellDeserialize_FaceLargerThanChunk_Throws()
	{
		var seg = NewSeg();
		// The single face needs five ints, a count plus four indices.
		var quad = seg.InsertShell(Quad, new[] { 4, 0, 1, 2, 3 }, null, null, false);
		byte[] data = Bytes(quad, 16);
		var target = seg.InsertShell();
		// Writing with chunk 16 succeeds, but reading with chunk 16 is expected to throw
		// InvalidDataException.
		Assert.Throws<InvalidDataException>(() => target.Deserialize(new BinaryReader(new MemoryStream(data)), 1, 16));
	}
}

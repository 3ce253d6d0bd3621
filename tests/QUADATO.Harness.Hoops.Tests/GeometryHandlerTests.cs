/*
 * Tests GeometryHandlerImpl by opening a fresh, uniquely named segment, calling the handler's
 * insert methods while it is open, and then reading the results back through the wrapper classes
 * (Segment, Line, Marker, Polyline, Text) and Module1 query calls. The tests check where each item
 * landed, the values it kept, and its key type. Texture definitions and deletion are checked the
 * same way, through the same Module1 queries.
 */
using System;
using System.Linq;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;

public class GeometryHandlerTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so no test shares this handler's state with
    /// another.
    /// </summary>
    readonly GeometryHandlerImpl handler = new GeometryHandlerImpl();

    static Point3 P(float x, float y, float z) => new Point3(x, y, z);

    // Runs the action with a fresh segment open, and returns that segment.
    static Segment InOpenSegment(Action action)
    {
        // The GUID name keeps each test's segment apart from those of other tests in the shared
        // segment tree.
        var seg = new Segment("/t_" + Guid.NewGuid().ToString("N"));
        seg.Open();
        // Close runs in finally, so an action that throws does not leave this segment open for the
        // inserts of later tests.
        try { action(); }
        finally { seg.Close(); }
        return seg;
    }

    static string TypeOf(long key)
    {
        // The type string is what the tests compare against, including "invalid" for a key that
        // has been deleted.
        Module1.HC_Show_Key_Type(key, out string type);
        return type;
    }

    [Fact]
    public void LinesAndMarkersGoIntoTheOpenSegment()
    {
        long line = 0, marker = 0, marker2 = 0;
        Segment seg = InOpenSegment(() =>
        {
            // The last argument, "2", shows up as the open segment's LineWeight of 2.0, not as a
            // field of the line.
            line = handler.CreateLine(1, 2, 3, 4, 5, 6, "2");
            marker = handler.CreateMarker(7, 8, 9);
            marker2 = handler.InsertMarker(P(1, 1, 1));
        });
        Assert.Equal(P(4, 5, 6), new Line(line).End);
        Assert.Equal(2.0, seg.LineWeight);
        Assert.Equal(P(7, 8, 9), new Marker(marker).Position);
        Assert.Equal(P(1, 1, 1), new Marker(marker2).Position);
        // Three geometries are counted: the line and both markers. The line weight adds no
        // geometry.
        Assert.Equal(3, seg.GeometryCount);
    }

    [Fact]
    public void PolylinesArcsAndGrids()
    {
        long polyline = 0, arc = 0, ellipticalArc = 0, radial = 0, quad = 0;
        var points = new[] { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0) };
        InOpenSegment(() =>
        {
            polyline = handler.InsertPolyline(points);
            arc = handler.InsertArc(P(1, 2, 0), 3, 0, 0.25);
            ellipticalArc = handler.InsertEllipticalArc(Point3.Zero, P(2, 0, 0), P(0, 1, 0), 0.5, 1);
            radial = handler.InsertRadialGrid(Point3.Zero, P(1, 0, 0), P(0, 1, 0), 3, 8);
            quad = handler.InsertRectangularGrid(Point3.Zero, P(1, 0, 0), P(0, 1, 0), 4, 5);
        });
        Assert.Equal(points, new Polyline(polyline).PointArray);

        // The arc's axes end at the radius from the centre, along x and y.
        Module1.HC_Show_Elliptical_Arc(arc, out float[] p, out float start, out float end);
        // With centre (1,2,0) and radius 3, the x axis ends at (4,2,0) and the y axis at (1,5,0).
        // The start and end fractions 0 and 0.25 pass through unchanged.
        Assert.Equal(new float[] { 1, 2, 0, 4, 2, 0, 1, 5, 0 }, p);
        Assert.Equal((0f, 0.25f), (start, end));
        Module1.HC_Show_Elliptical_Arc(ellipticalArc, out p, out start, out end);
        // The elliptical arc keeps its centre, major point and minor point exactly as given.
        Assert.Equal(new float[] { 0, 0, 0, 2, 0, 0, 0, 1, 0 }, p);
        Assert.Equal((0.5f, 1f), (start, end));

        Module1.HC_Show_Grid(radial, out string type, out _, out _, out _, out int c1, out int c2);
        Assert.Equal(("radial", 3, 8), (type, c1, c2));
        Module1.HC_Show_Grid(quad, out type, out _, out _, out _, out c1, out c2);
        Assert.Equal(("quadrilateral", 4, 5), (type, c1, c2));
    }

    [Fact]
    public void LWPolylineSkipsRunsOfFewerThanTwoPoints()
    {
        long key = 0;
        // The two-point and three-point runs each become a polyline. The single point and the
        // empty run give nothing.
        var runs = new[]
        {
            new[] { P(0, 0, 0), P(1, 0, 0) },
            new[] { P(5, 5, 5) },
            new Point3[0],
            new[] { P(0, 1, 0), P(1, 1, 0), P(2, 2, 0) },
        };
        var arcs = new[] { new ArcVals { Center = Point3.Zero, Radius = 1, Start = 0, End = 0.5 } };
        Segment seg = InOpenSegment(() => key = handler.InsertLWPolyline("lw", runs, arcs));

        // The returned key is a new child segment named "lw" under the open segment, not a
        // geometry.
        var lw = new Segment(key);
        Assert.Equal(seg.KeyId, lw.Parent.KeyId);
        Assert.Equal("lw", lw.Name);
        // The arc comes first, then the surviving runs in their given order.
        Assert.Equal(new[] { "elliptical arc", "polyline", "polyline" }, lw.Geometries.Select(g => TypeOf(g.KeyId)));
    }

    [Fact]
    public void ShellsIncludesTexturesAndDelete()
    {
        long circle = 0, shell = 0, include = 0;
        var target = new Segment("/t_" + Guid.NewGuid().ToString("N"));
        InOpenSegment(() =>
        {
            circle = Geometry.InsertCircle(Point3.Zero, 1).KeyId;
            // The shell is built from the circle's key, with an empty option string.
            shell = handler.InsertShellGeometry(circle, "");
            include = handler.IncludeGeomPrimitive(target.KeyId);
        });
        Assert.Equal("shell", TypeOf(shell));
        Assert.Equal("include", TypeOf(include));

        string name = "tex_" + Guid.NewGuid().ToString("N");
        handler.DefineTexture(name, "source=foo");
        // `using` frees the native string once the test ends.
        using var namePtr = new StringPtr(name);
        Module1.HC_Show_Texture(namePtr.ToCharPointer(), out string definition);
        Assert.Contains("source=foo", definition);

        handler.Delete(circle);
        // The shell still exists after the circle is deleted, so it does not depend on the
        // circle's key.
        Assert.Equal("invalid", TypeOf(circle));
        Assert.Equal("shell", TypeOf(shell));
    }

    [Fact]
    public void AnnotationStandsAtTheGivenPosition()
    {
        long annotation = 0, measure = 0;
        Segment seg = InOpenSegment(() =>
        {
            annotation = handler.InsertAnnotation("note", P(1, 2, 3), P(4, 5, 6), null);
            measure = handler.InsertMeasure("12 mm", P(0, 1, 0), Point3.Zero, 12f, null, "distance");
        });
        // The annotation is a child segment of the open segment, and its text stands at the first
        // point, (1,2,3).
        Assert.Equal(seg.KeyId, new Segment(annotation).Parent.KeyId);
        Text note = new Segment(annotation).Geometries.OfType<Text>().Single();
        Assert.Equal(P(1, 2, 3), note.Position);
        // The measured value 12 shows up as size=12 in the font of the measure's segment.
        Assert.Contains("size=12", new Segment(measure).NetTextFont);
    }
}

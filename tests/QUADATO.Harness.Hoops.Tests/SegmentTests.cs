/*
 * Exercises the Segment wrapper: lookup by path, walking the tree, copy, move, rename and delete,
 * attributes and their inheritance through the Net properties, user data, camera and transforms,
 * bounds, pixel–world mapping, statistics, level of detail, and wrong keys or null values. Each
 * test builds a uniquely named root, so inherited attributes and child counts see only its own
 * segments. Values with no getter on Segment are read back through Module1 queries on the segment
 * path, using StringPtr, which converts from a string and is disposed after use.
 */
using System;
using System.Linq;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.Geometries;
using QUADATO.Harness.MathLib.Styling;

public class SegmentTests
{
    private static Segment NewRoot() => new Segment("/t_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Compares to 3 decimal places.
    /// </summary>
    private static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);

    [Fact]
    public void SegmentsAreFoundByPathAndWalkedAsATree()
    {
        var root = NewRoot();
        var a = new Segment(root.Path + "/A");
        // Paths ignore case: "/A" and "/a" give the same key, and the name is read back lowercase.
        Assert.Equal(a.KeyId, new Segment(root.Path + "/a").KeyId);
        Assert.Equal("a", a.Name);
        Assert.Equal(root.KeyId, a.Parent.KeyId);
        // The top segment "/" has no parent, so Parent is null.
        Assert.Null(new Segment("/").Parent);

        // CreateInOpenSegment needs root to be open.
        root.Open();
        var b = new Segment(new NodeHandlerImpl().CreateInOpenSegment("b"));
        root.Close();
        // Children come back in creation order.
        Assert.Equal(new[] { a.KeyId, b.KeyId }, root.Children.Select(c => c.KeyId));

        a.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        a.InsertLine(new Point3(0, 0, 0), new Point3(0, 1, 0));
        Assert.Equal(2, a.GeometryCount);
        int visited = 0;
        // ForEach counts root itself plus its two children, giving 3.
        root.ForEach(s => visited++);
        Assert.Equal(3, visited);
    }

    [Fact]
    public void SegmentsAreCopiedMovedRenamedAndDeleted()
    {
        var root = NewRoot();
        var a = new Segment(root.Path + "/a");
        var b = new Segment(root.Path + "/b");
        // Copy returns a new segment under b and leaves a where it was.
        Assert.Equal(b.Path + "/a", a.Copy(b).Path);
        a.Move(b);
        Assert.Equal(b.Path + "/a", a.Path);
        // Rename takes a full path, and the name is its last part.
        a.Rename(b.Path + "/c");
        Assert.Equal("c", a.Name);

        a.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        a.DeleteGeometry();
        Assert.Equal(0, a.GeometryCount);
        b.DeleteChildren();
        Assert.Empty(b.Children);
        // DeleteChildren removed a, so wrapping its old key gives −1.
        Assert.Equal(-1, new Segment(a.KeyId).KeyId);

        var d = new Segment(root.Path + "/d");
        var kid = new Segment(d.Path + "/kid");
        // A "nonscalable" segment is put between d and its existing children and carries a "mask
        // transform" rendering option.
        d.MakeNonScalable();
        var nonScalable = d.Children.Single();
        Assert.Equal("nonscalable", nonScalable.Name);
        Assert.Equal(kid.KeyId, nonScalable.Children.Single().KeyId);
        Assert.Contains("mask transform", nonScalable.RenderingOptions);
    }

    [Fact]
    public void AttributesAreSetAndInherited()
    {
        var root = NewRoot();
        var child = new Segment(root.Path + "/child");
        root.Color = "faces=red, lines=blue";
        // The child sets no colour of its own, so it inherits the faces colour through NetColor
        // while its FaceColor stays null.
        Assert.Contains("faces=red", child.NetColor);
        Assert.Equal(new FlexColor(1, 0, 0), child.NetFaceColor);
        Assert.Equal(new FlexColor(0, 0, 1), root.LineColor);
        Assert.Null(child.FaceColor);

        // A nested faces colour is split into its diffuse and transmission parts.
        root.Color = "faces=(diffuse=red, transmission=(R = 0.5 G = 0.5 B = 0.5))";
        Assert.Equal(new FlexColor(1, 0, 0), root.FaceDiffuseColor);
        Assert.Equal(new FlexColor(0.5f, 0.5f, 0.5f), root.FaceTransmissionColor);
        // An RGB-only string is returned verbatim and applies to faces.
        root.Color = "R=1.0 G=1.0 B=1.0";
        Assert.Equal("R=1.0 G=1.0 B=1.0", root.Color);
        Assert.Equal(new FlexColor(1, 1, 1), root.FaceColor);

        root.LineWeight = 2;
        Assert.Equal(2, root.LineWeight);
        Assert.Equal(2, child.NetLineWeight);
        root.VariableLineWeight = "3 pixels";
        // "3 pixels" reads back as a line weight of 3.
        Assert.Equal(3, root.LineWeight);

        root.Visibility = "faces, edges";
        root.Visibility = "edges";
        // Setting "edges" after "faces, edges" still reads "faces, edges", so a new visibility
        // string adds to the earlier one instead of replacing it.
        Assert.Equal("faces, edges", root.Visibility);
        root.set_VisibilityOption("faces", "off");
        Assert.Equal("off", root.get_VisibilityOption("faces"));
        // The indexer returns the inherited visibility value.
        Assert.Equal("off", child["faces"]);
        root.set_UserOption("part", "7");
        Assert.Equal("7", child.get_NetUserOption("part"));

        // One Unicode option is set on its own; assigning UnicodeOptions later sets the whole
        // string.
        root.set_UnicodeOption("utf8", "on");
        using (StringPtr path = root.Path)
        {
            Module1.HC_QShow_Unicode_Options(path, out string one);
            Assert.Equal("utf8=on", one);
            root.UnicodeOptions = "utf16";
            Module1.HC_QShow_Unicode_Options(path, out string whole);
            Assert.Contains("utf16", whole);
        }
    }

    [Fact]
    public void UserDataColorMapAndWindowAreStored()
    {
        var root = NewRoot();
        var child = new Segment(root.Path + "/child");
        root.set_UserData(3, new byte[] { 1, 2, 3 });
        Assert.Equal(new byte[] { 1, 2, 3 }, root.get_UserData(3));
        // User data is stored under index 3 on root only, so the child has none locally but
        // inherits it through get_NetUserData.
        Assert.Null(child.get_UserData(3));
        Assert.Equal(new byte[] { 1, 2, 3 }, child.get_NetUserData(3));
        // Null removes the data, so nothing is inherited afterwards.
        root.set_UserData(3, null);
        Assert.Null(child.get_NetUserData(3));

        root.SetColorMap("red, blue");
        root.Window = new Rect(-1, 0, -1, 0);
        using (StringPtr path = root.Path)
        {
            Module1.HC_QShow_Color_Map(path, out string map);
            Assert.Equal("red, blue", map);
            Module1.HC_QShow_Window(path, out float left, out float right, out _, out _);
            Assert.Equal((-1f, 0f), (left, right));
        }

        // A texture definition belongs to this segment, whatever segment is open.
        child.set_TextureDefinition("wood", "source=grain");
        using (StringPtr path = child.Path)
        using (StringPtr name = "wood")
        {
            Module1.HC_QShow_Local_Texture(path, name, out string definition);
            Assert.Equal("source=grain", definition);
            child.set_TextureDefinition("wood", null);
            Module1.HC_QShow_Local_Texture(path, name, out definition);
            Assert.Null(definition);
        }
        // A refused definition leaves no segment open.
        root.Open();
        Assert.ThrowsAny<ArgumentException>(() => child.set_TextureDefinition("", "source=grain"));
        // Root is still open after the refused call, so "after" is created under root and child
        // keeps no children.
        new NodeHandlerImpl().CreateInOpenSegment("after");
        root.Close();
        Assert.Empty(child.Children);
    }

    [Fact]
    public void CameraAndTextureMatrixRoundTrip()
    {
        var root = NewRoot();
        var camera = root.Camera;
        camera.Position = new Point3(0, 0, 10);
        camera.Target = new Point3(1, 0, 0);
        camera.Up = new Vector3(0, 0, 1);
        camera.Width = 4;
        camera.Height = 3;
        camera.Projection = "orthographic";
        Assert.Equal(new Point3(0, 0, 10), camera.Position);
        Assert.Equal(new Point3(1, 0, 0), camera.Target);
        Assert.Equal(new Vector3(0, 0, 1), camera.Up);
        Assert.Equal(4, camera.Width);
        Assert.Equal(3, camera.Height);
        Assert.Equal("orthographic", camera.Projection);
        // Each camera field reads back as set, and the camera then reports valid.
        Assert.True(camera.IsValid());

        // Uniform scale 2 with an x translation of 1 in the last row.
        var m = HMatrix.FromArray(new float[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 1, 0, 0, 1 });
        root.Texture.Matrix = m;
        Assert.Equal(HMatrix.ToArray(m), HMatrix.ToArray(root.Texture.Matrix));
        // A new child inherits the texture matrix through NetMatrix.
        Assert.Equal(HMatrix.ToArray(m), HMatrix.ToArray(new Segment(root.Path + "/c").Texture.NetMatrix));
    }

    [Fact]
    public void CameraMovesAndTransformsCompose()
    {
        var root = NewRoot();
        var camera = root.Camera;
        camera.Position = new Point3(0, 0, -5);
        camera.Target = Point3.Zero;
        camera.Up = new Vector3(0, 1, 0);
        camera.Zoom(2);
        // After Zoom(2) the camera width is expected to be 1.
        Near(1, camera.Width);
        // Dolly moves eye and target together by 1 along z: −5 becomes −4 and 0 becomes 1.
        camera.Dolly(0, 0, 1);
        Near(-4, camera.Position.z);
        Near(1, camera.Target.z);
        // Orbit by 90° keeps the distance of 5 and swings the eye level with the target in z.
        camera.Orbit(90, 0);
        Near(5, new Vector3(camera.Target, camera.Position).Length());
        Near(camera.Target.z, camera.Position.z);
        // Roll by 90° turns the up vector away from y.
        camera.Roll(90);
        Near(0, camera.Up.y);
        Point3 eye = camera.Position;
        // Pan turns about the eye: the position stays and the target swings round at the same
        // distance of 5.
        camera.Pan(180, 0);
        Assert.Equal(eye, camera.Position);
        Near(5, new Vector3(camera.Target, camera.Position).Length());

        root.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        root.ScaleBy(new Vector3(2, 2, 2));
        root.RotateBy(new Vector3(0, 0, 90));
        Box box = root.BoundingBox;
        // The line from x 0 to 1, scaled 2 and rotated 90° about z, runs 2 along y with no x
        // extent.
        Near(2, box.Max.y - box.Min.y);
        Near(0, box.Max.x - box.Min.x);
        root.TransformBy(HMatrix.FromArray(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 5, 0, 0, 1 }));
        // TransformBy composes a translation of 5 in x onto the earlier scale and rotation.
        Near(5, root.BoundingBox.Min.x);
        // Matrix.Invalid removes the transform, so the line is back at x 0 to 1.
        root.Matrix = Matrix4.Invalid;
        Near(1, root.BoundingBox.Max.x);

        // The text path finds the segment by its key name.
        root.TextPath = new Vector3(1, 0, 0);
        // Vector3.Invalid unsets the text path again.
        root.TextPath = Vector3.Invalid;
    }

    [Fact]
    public void BoundsFollowTheSegmentsOwnTransform()
    {
        var root = NewRoot();
        // An empty segment has an invalid bounding box.
        Assert.False(root.BoundingBox.IsValid());
        root.InsertLine(new Point3(0, 0, 0), new Point3(2, 2, 2));
        root.TranslateBy(new Vector3(10, 0, 0));
        Near(0, root.BoundingBoxLocal.Min.x);
        Box box = root.BoundingBox;
        // BoundingBoxLocal ignores the segment's own translation, BoundingBox applies it: x runs 0
        // to 2 locally and 10 to 12 after it.
        Near(10, box.Min.x);
        Near(12, box.Max.x);
        var sphere = root.BoundingSphere;
        Near(11, sphere.Center.x);
        // The sphere is centred at x 11, and its radius is half of the cube's diagonal 2√3, that
        // is √3.
        Near((float)Math.Sqrt(3), sphere.Radius);
        Near((float)Math.Sqrt(3), root.BoundingSphereLocal.Radius);
    }

    [Fact]
    public void PixelsAndWorldMapBothWays()
    {
        var root = NewRoot();
        var world = new Point3(0.5f, 0.25f, 0);
        Point3 pixel = root.WorldToPixel(world);
        Point3 back = root.PixelToWorld(pixel);
        Near(world.x, back.x);
        Near(world.y, back.y);
        Near(world.z, back.z);

        // Projecting the pixel onto the plane z = 0 must give the original point.
        Point3 onPlane = root.PixelToWorld(pixel, new Plane(0, 0, 1, 0));
        Near(world.x, onPlane.x);
        Near(world.y, onPlane.y);
        Near(0, onPlane.z);

        // The ray runs along x at y 0.25 through the original point, so the result must lie on it.
        Point3 onRay = root.PixelToWorld(pixel, new Ray(new Point3(0, 0.25f, 0), new Vector3(1, 0, 0)));
        Near(world.x, onRay.x);
        Near(world.y, onRay.y);
    }

    [Fact]
    public void StatisticsCountTheSubtreeAndFreeOnce()
    {
        var root = NewRoot();
        root.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        new Segment(root.Path + "/c").InsertMarker(new Point3(0, 0, 0));
        var statistics = root.Statistics;
        // Counts cover the subtree: the line in root and the marker in child "c".
        Assert.Equal(1, statistics.Lines);
        Assert.Equal(1, statistics.Markers);
        statistics.Dispose();
        // A second Dispose must do nothing, and the counts read 0 once disposed.
        statistics.Dispose();
        Assert.Equal(0, statistics.Lines);
    }

    [Fact]
    public void LevelsOfDetailAreGeneratedForShells()
    {
        var root = NewRoot();
        var points = new[] { new Point3(0, 0, 0), new Point3(1, 0, 0), new Point3(1, 1, 0), new Point3(0, 1, 0), new Point3(2, 0, 0), new Point3(2, 1, 0) };
        var faces = new[] { 3, 0, 1, 2, 3, 0, 2, 3, 3, 1, 4, 5, 3, 1, 5, 2 };
        var shell = new Segment(root.Path + "/c").InsertShell(points, faces, null, null, false);
        // Generating on root must reach the shell in child "c" and give it the two requested
        // levels.
        root.GenerateLOD(2, 0.5f);
        Module1.HC_Show_Geometry_LOD_Count(shell.KeyId, out int levels);
        Assert.Equal(2, levels);
    }

    [Fact]
    public void SystemManagerRegistersTheResetOnce()
    {
        SystemManager.__init();
        int handlers = h.ModuleUninitializer._ModuleUninitializer.Count;
        Assert.True(handlers > 0);
        SystemManager.__init();
        // A second __init must not register a handler again, so the count stays the same.
        Assert.Equal(handlers, h.ModuleUninitializer._ModuleUninitializer.Count);
        Assert.NotEqual((nint)0, SystemManager.CriticalSection);
    }

    [Fact]
    public void WrongKeysAndNullValuesAreHandled()
    {
        var root = NewRoot();
        var line = root.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        var notASegment = new Segment(line.KeyId);
        // A line key does not name a segment, so the wrapper reports −1 and has no Parent.
        Assert.Equal(-1, notASegment.KeyId);
        Assert.Null(notASegment.Parent);

        root.Color = "red";
        // Null unsets the colour and a visibility option, so both read back null.
        root.Color = null;
        Assert.Null(root.Color);
        root.set_VisibilityOption("faces", "off");
        root.set_VisibilityOption("faces", null);
        Assert.Null(root.get_VisibilityOption("faces"));
        root.LineWeight = double.NaN;
        // NaN is stored and read back as NaN.
        Assert.True(double.IsNaN(root.LineWeight));
    }
}

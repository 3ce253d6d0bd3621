/*
 * Exercises Hoops3d through xUnit facts. Each test builds a fresh view with NewView and drives it
 * either through its managed members or through Native calls on InternalViewMVO. It then checks
 * the resulting segment tree, settings or counters. Most facts dispose the view with using. The
 * geometry library and its static primitives are shared between facts rather than owned by one
 * view.
 */
using System;
using System.IO;
using System.Linq;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using static QUADATO.Harness.Hoops.Hoops3d;
using BoundingSphere = QUADATO.Harness.MathLib.Geometries.Sphere;

public unsafe class ViewTests
{
    /// <summary>
    /// Every view is built from the same handle value, yet SegmentsAndLibrariesHangTogether and
    /// SaveThenLoadGivesTheSameScene keep two views alive at once and expect each one to get its
    /// own scene and libraries.
    /// </summary>
    static Hoops3d NewView() => new Hoops3d(new IntPtr(1));

    /// <summary>
    /// Joins the parent's path and the name with a slash, so Child(Child(m, "a"), "b") names m.Path
    /// + "/a/b"; the segment is reached by its path alone.
    /// </summary>
    static Segment Child(Segment parent, string name) => new Segment(parent.Path + "/" + name);

    [Fact]
    public void ViewIsFoundFromAnySegmentBelowItsWindow()
    {
        using var view = NewView();
        Segment deep = Child(Child(view.Model, "a"), "b");
        // FindView has to climb from a segment two levels under Model up to the owning window; the
        // pointer result is compared with InternalViewMVO.
        Assert.True(Hoops3d.FindView(deep.KeyId) == view.InternalViewMVO);
        Assert.True(Hoops3d.FindView(view.Scene.KeyId) == view.InternalViewMVO);
    }

    [Fact]
    public void FindViewOutsideAnyWindowGivesNull()
    {
        // A GUID-based top-level name keeps this segment outside every view's tree, so no window
        // lies above it.
        var seg = new Segment("/t_" + Guid.NewGuid().ToString("N"));
        Assert.True(Hoops3d.FindView(seg.KeyId) == null);
    }

    [Fact]
    public void SegmentsAndLibrariesHangTogether()
    {
        using var view = NewView();
        Assert.Equal("opengl", view.Driver);
        // Scene holds View and View holds Model, which gives the chain Scene, View, Model.
        Assert.Equal(view.Scene.KeyId, view.View.Parent.KeyId);
        Assert.Equal(view.View.KeyId, view.Model.Parent.KeyId);
        foreach (Segment s in new[] { view.Construction, view.Overwrite, view.Axis, view.WindowSpace, view.IncludeScene })
            Assert.StartsWith(view.Scene.Path + "/", s.Path);
        Assert.Equal("orthographic", view.WindowSpaceUniform.Camera.Projection);
        Assert.Equal(view.WindowSpace.KeyId, view.WindowSpaceUniform.Parent.KeyId);

        // The expected paths embed the model's name, which keeps one view's per-model libraries
        // apart from another's. Only the global object library and the shared image library are
        // common to all views.
        string m = view.Model.Name, lib = "/include library/";
        Assert.Equal(new[] { lib + "object library", lib + "geometry library/" + m + "/object library",
            lib + "geometry library/" + m + "/zombie library", "/style library/" + m, lib + "image library/" + m, lib + "image library/shared" },
            new[] { view.GlobalObjectLibrary, view.ModelObjectLibrary, view.ModelZombieLibrary, view.StyleLibrary,
                view.ImageLibrary, view.SharedImageLibrary }.Select(s => s.Path));
        using (var other = NewView())
            Assert.NotEqual(view.StyleLibrary.Path, other.StyleLibrary.Path);
        Assert.Equal(new Segment("?Include Library/Geometry Library").KeyId, Hoops3d.GetGeometryLibraryKey());

        // The line goes straight into Model, so its owner segment must be Model itself.
        Line line = view.Model.InsertLine(Point3.Zero, new Point3(1, 0, 0));
        Assert.Equal(view.Model.KeyId, Hoops3d.GetOwnerSegment(line.KeyId).KeyId);
        Assert.True(view.PPM.x > 0 && view.PPM.y > 0);
    }

    [Fact]
    public void InitPrimitivesBuildsFiveLevelsOfEachShape()
    {
        // Each shape must get five levels named shape_Q0 to shape_Q4, each ending in a Shell, and
        // the static primitives lists must mirror them.
        Hoops3d.InitPrimitives();
        var lib = new Segment("?Include Library/Geometry Library");
        foreach (string shape in new[] { "cone", "cylinder", "hemisphere", "sphere", "barrel" })
            for (int i = 0; i < 5; i++)
                Assert.IsType<Shell>(Child(lib, shape + "_Q" + i).Geometries.Last());
        Assert.Equal(5, Hoops3d.primitives.spheres.Count);
        Assert.Equal(lib.KeyId, Hoops3d.primitives.plane.Parent.KeyId);

        // Every solid is closed: vertices - edges + faces = 2.
        Primitives p = Hoops3d.primitives;
        // Each solid's last geometry is taken as its shell. For example, a cube shell with 8
        // vertices, 12 edges and 6 faces gives 8 - 12 + 6 = 2.
        foreach (Segment solid in new[] { p.box, p.boxC }.Concat(p.cones).Concat(p.cylinders).Concat(p.hemispheres).Concat(p.spheres).Concat(p.barrels))
        {
            var shell = (Shell)solid.Geometries.Last();
            Assert.Equal(2, shell.VertexArray.Length - shell.EdgeCount + shell.FaceCount);
        }
    }

    [Fact]
    public void ProjectionViewRenderAndAxisModes()
    {
        using var view = NewView();
        HBaseView* p = view.InternalViewMVO;
        view.Projection = ProjectionType.Orthographic;
        Assert.Equal(ProjectionType.Orthographic, view.Projection);
        // Setting None is ignored, so the earlier Orthographic value stays.
        view.Projection = ProjectionType.None;
        Assert.Equal(ProjectionType.Orthographic, view.Projection);
        view.Projection = ProjectionType.Stretched;
        Assert.Equal(ProjectionType.Stretched, view.Projection);

        // The modes are set natively and read back through the managed properties, which tests the
        // mapping: top gives Top, hidden line gives Outline, and Phong falls to Unknown.
        Native.HC_KSet_View_Mode(p, HViewOrientation.HVO_HEM_TOP);
        Assert.Equal(ViewType.Top, view.ViewMode);
        Native.HC_KSet_View_Rendering_Options(p, HRenderMode.HRM_HIDDEN_LINE);
        Assert.Equal(RenderType.Outline, view.RenderMode);
        Native.HC_KSet_View_Rendering_Options(p, HRenderMode.HRM_PHONG);
        Assert.Equal(RenderType.Unknown, view.RenderMode);
        Native.HC_KSet_Axis_Control(p, AxisMode.HAX_SHOW_THREE_AXES);
        Assert.True(view.AxisVisible);
    }

    [Fact]
    public void CullingAndLodSettings()
    {
        using var view = NewView();
        HBaseView* p = view.InternalViewMVO;
        // All setters run first; then culling method and simple occlusion are read natively, while
        // the thresholds and the LOD mode are read back through the managed getters.
        view.EnableConstantFrameRate(true, 20);
        view.EnableOcclusionCulling(true);
        view.SetCullingThreshold(7);
        view.SetLodMode(true);
        view.SetLodThreshold(3);
        Assert.True(Native.HC_KShow_View_Culling_Method(p));
        Assert.True(Native.HC_KShow_View_Simple_Occlusion_Culling(p));
        Assert.Equal(7, view.GetCullingThreshold());
        Assert.True(view.GetLodMode());
        Assert.Equal(3, view.GetLodThreshold());
    }

    [Fact]
    public void CameraAnimationAndSmoothTransition()
    {
        using var view = NewView();
        HBaseView* p = view.InternalViewMVO;
        view.AnimateCamera = true;
        Assert.True(view.AnimateCamera);
        // StartCamera must switch smooth transition on, and StopCamera must switch it off again.
        view.StartCamera();
        Assert.True(Native.HC_KShow_View_Smooth_Transition(p));
        view.StopCamera();
        Assert.False(Native.HC_KShow_View_Smooth_Transition(p));
    }

    [Fact]
    public void FitPutsTheSegmentInTheMiddleOfTheView()
    {
        using var view = NewView();
        Segment group = Child(view.Model, "group");
        // The parent group is shifted by 100 along x, so the line does not sit at the model
        // origin; results are checked through part's own WorldToWindow.
        group.TranslateBy(new Vector3(100, 0, 0));
        Segment part = Child(group, "part");
        part.InsertLine(new Point3(10, 20, 30), new Point3(14, 20, 30));
        Point3 mid = new Point3(12, 20, 30), end = new Point3(14, 20, 30);
        Segment._Camera camera = view.View.Camera;

        view.Fit(part);
        Assert.Equal((0f, 0f), Round(part.WorldToWindow(mid)));
        // The line runs from 10 to 14 on x, so it is 4 long, and the smaller camera field side is
        // expected to be 4 within three decimals.
        Assert.Equal(4, Math.Min(camera.Width, camera.Height), 3);

        // A window rectangle around the line's end: the end moves to the middle, the field halves.
        Point3 w = part.WorldToWindow(end);
        // The rectangle spans half a unit each way around the line's end in window coordinates;
        // after the fit, the field goes from 4 to 2.
        view.Fit(new Rect(w.x - 0.5f, w.x + 0.5f, w.y - 0.5f, w.y + 0.5f));
        Assert.Equal((0f, 0f), Round(part.WorldToWindow(end)));
        Assert.Equal(2, Math.Min(camera.Width, camera.Height), 3);

        // The rectangle fit moved the end to the centre, so this fit must bring the midpoint back
        // there.
        view.FitSegmentMVO(part);
        Assert.Equal((0f, 0f), Round(part.WorldToWindow(mid)));

        Point3 target = camera.Target;
        // A sphere with an invalid centre must leave the camera target unchanged.
        view.Fit(new BoundingSphere(Point3.Invalid, 1));
        Assert.Equal(target, camera.Target);
    }

    /// <summary>
    /// Rounds to three places; adding 0f turns a negative zero into positive zero before the tuple
    /// is compared.
    /// </summary>
    static (float, float) Round(Point3 p) => ((float)Math.Round(p.x, 3) + 0f, (float)Math.Round(p.y, 3) + 0f);

    [Fact]
    public void UpdateCountsOneRedraw()
    {
        using var view = NewView();
        // The update count is global, so the test checks the difference across a single Update
        // call.
        int before = Native.HC_Show_Update_Count();
        view.Update(view.Model);
        Assert.Equal(before + 1, Native.HC_Show_Update_Count());
    }

    [Fact]
    public void SaveThenLoadGivesTheSameScene()
    {
        // A GUID file name keeps parallel or repeated runs from sharing a file.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        using var view = NewView();
        using var other = NewView();
        Segment a = Child(view.Model, "a");
        a.InsertLine(Point3.Zero, new Point3(1, 1, 1));
        a.InsertMarker(new Point3(2, 0, 0));
        Child(a, "b").InsertCircle(Point3.Zero, 1.0);
        // Model holds a with two geometries (a line and a marker) and a grandchild b with a
        // circle. The reloaded tree in the other view must have that shape.
        Assert.True(view.Save(file));
        Assert.True(other.Load(file));
        File.Delete(file);
        Segment a2 = other.Model.Children.Single();
        Assert.Equal("a", a2.Name);
        Assert.Equal(2, a2.GeometryCount);
        Assert.IsType<Circle>(a2.Children.Single().Geometries.Single());
        // The file was already deleted, so Load must report false rather than throw.
        Assert.False(other.Load(file));
    }

    [Fact]
    public void PrintRecordsTheJob()
    {
        using var view = NewView();
        Assert.True(view.Print("job", true));
        // A fresh view has printed nothing before this call, so exactly one job is recorded.
        Assert.Equal(1, Native.HC_KShow_Print_Count(view.InternalViewMVO));
    }

    [Fact]
    public void ComputeSelectionGivesTheNearestFirst()
    {
        using var view = NewView();
        Segment far = Child(view.Model, "far"), near = Child(view.Model, "near");
        // far sits at z 3 and near at z -1; the expected order, near first, means z -1 counts as
        // nearer in this view.
        far.InsertCircle(new Point3(0, 0, 3), 1.0);
        near.InsertCircle(new Point3(0, 0, -1), 0.5);

        var picked = view.ComputeSelection(view.Model, new Point2(0, 0));
        Assert.Equal(new[] { "near", "far" }, picked.Select(s => s.segment.Name));
        Assert.False(view.IsSelectionCubeSegment(picked[0]));
        // The point (-0.9, -0.9) misses both circles, so the list is empty rather than null.
        Assert.Empty(view.ComputeSelection(view.Model, new Point2(-0.9f, -0.9f)));
        // Turning visibility off removes near from the hits and leaves far alone.
        near.Visibility = "off";
        Assert.Equal(new[] { "far" }, view.ComputeSelection(view.Model, new Point2(0, 0)).Select(s => s.segment.Name));
        view.ClearCubeHighlight();
    }

    [Fact]
    public void ShowBoundsAndShellSelectionSwitchOnAndOff()
    {
        using var view = NewView();
        HBaseView* p = view.InternalViewMVO;
        Segment part = Child(view.Model, "part");
        // ShowBounds toggles the net view operator control for that segment's key.
        view.ShowBounds(part, true);
        Assert.True(Native.HC_KShow_Net_View_Operator_Control(p, part.KeyId));
        view.ShowBounds(part, false);
        Assert.False(Native.HC_KShow_Net_View_Operator_Control(p, part.KeyId));
        view.BeginShellSelection();
        Assert.True(Native.HC_KShow_Shell_Selection(p));
        view.EndShellSelection();
        Assert.False(Native.HC_KShow_Shell_Selection(p));
    }

    [Fact]
    public void CommentCodeGenerationSetsTheSystemOption()
    {
        using var view = NewView();
        view.CommentCodeGeneration("made by a test");
        // The option name is passed as a char pointer held by StringPtr, which is released at the
        // end of the test; the value comes back wrapped in single quotes.
        using var option = new StringPtr("code generation comment");
        Module1.HC_Show_One_System_Option(option.ToCharPointer(), out string value);
        Assert.Equal("'made by a test'", value);
    }

    [Fact]
    public void DisposeDeletesTheViewOnce()
    {
        var view = NewView();
        long scene = view.Scene.KeyId;
        // After Dispose, the pointer is null and the scene key reads as invalid. The second
        // Dispose must return without throwing for the test to pass.
        view.Dispose();
        Assert.True(view.InternalViewMVO == null);
        Module1.HC_Show_Key_Type(scene, out string type);
        Assert.Equal("invalid", type);
        view.Dispose();
    }
}

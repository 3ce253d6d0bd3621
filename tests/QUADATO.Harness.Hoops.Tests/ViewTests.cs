using System;
using System.IO;
using System.Linq;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using BoundingSphere = QUADATO.Harness.MathLib.Geometries.Sphere;

public unsafe class ViewTests
{
    static Hoops3d NewView() => new Hoops3d(new IntPtr(1));

    static Segment Child(Segment parent, string name) => new Segment(parent.Path + "/" + name);

    [Fact]
    public void ViewIsFoundFromAnySegmentBelowItsWindow()
    {
        using var view = NewView();
        Segment deep = Child(Child(view.Model, "a"), "b");
        Assert.True(view.InternalViewMVO != null);
        Assert.True(Hoops3d.FindView(deep.KeyId) == view.InternalViewMVO);
        Assert.True(Hoops3d.FindView(view.Scene.KeyId) == view.InternalViewMVO);
    }

    [Fact]
    public void FindViewOutsideAnyWindowGivesNull()
    {
        var seg = new Segment("/t_" + Guid.NewGuid().ToString("N"));
        Assert.True(Hoops3d.FindView(seg.KeyId) == null);
    }

    [Fact]
    public void SegmentsAndLibrariesHangTogether()
    {
        using var view = NewView();
        Assert.Equal("opengl", view.Driver);
        Assert.Equal(view.Scene.KeyId, view.View.Parent.KeyId);
        Assert.Equal(view.View.KeyId, view.Model.Parent.KeyId);
        foreach (Segment s in new[] { view.Construction, view.Overwrite, view.Axis, view.WindowSpace })
            Assert.StartsWith(view.Scene.Path + "/", s.Path);
        Assert.StartsWith(view.Scene.Path + "/", view.IncludeScene.Path);
        Assert.Equal("orthographic", view.WindowSpaceUniform.Camera.Projection);
        Assert.Equal(view.WindowSpace.KeyId, view.WindowSpaceUniform.Parent.KeyId);

        string model = view.Model.Name;
        Assert.Equal("/include library/object library", view.GlobalObjectLibrary.Path);
        Assert.Equal("/include library/geometry library/" + model + "/object library", view.ModelObjectLibrary.Path);
        Assert.Equal("/include library/geometry library/" + model + "/zombie library", view.ModelZombieLibrary.Path);
        Assert.Equal("/style library/" + model, view.StyleLibrary.Path);
        Assert.Equal("/include library/image library/" + model, view.ImageLibrary.Path);
        Assert.Equal("/include library/image library/shared", view.SharedImageLibrary.Path);
        Assert.Equal(new Segment("?Include Library/Geometry Library").KeyId, Hoops3d.GetGeometryLibraryKey());

        Line line = view.Model.InsertLine(Point3.Zero, new Point3(1, 0, 0));
        Assert.Equal(view.Model.KeyId, Hoops3d.GetOwnerSegment(line.KeyId).KeyId);
        Assert.True(view.PPM.x > 0 && view.PPM.y > 0);
    }

    [Fact]
    public void InitPrimitivesBuildsFiveLevelsOfEachShape()
    {
        Hoops3d.InitPrimitives();
        var lib = new Segment("?Include Library/Geometry Library");
        foreach (string shape in new[] { "cone", "cylinder", "hemisphere", "sphere", "barrel" })
            for (int i = 0; i < 5; i++)
                Assert.IsType<Shell>(Child(lib, shape + "_Q" + i).Geometries.Last());
        Assert.Equal(5, Hoops3d.primitives.spheres.Count);
        Assert.Equal(lib.KeyId, Hoops3d.primitives.box.Parent.KeyId);
        Assert.IsType<Shell>(Hoops3d.primitives.plane.Geometries.Last());
    }

    [Fact]
    public void ProjectionViewRenderAndAxisModes()
    {
        using var view = NewView();
        view.Projection = Hoops3d.ProjectionType.Orthographic;
        Assert.Equal(Hoops3d.ProjectionType.Orthographic, view.Projection);
        view.Projection = Hoops3d.ProjectionType.None;
        Assert.Equal(Hoops3d.ProjectionType.Orthographic, view.Projection);
        view.Projection = Hoops3d.ProjectionType.Stretched;
        Assert.Equal(Hoops3d.ProjectionType.Stretched, view.Projection);

        Native.HC_KSet_View_Mode(view.InternalViewMVO, HViewOrientation.HVO_HEM_TOP);
        Assert.Equal(Hoops3d.ViewType.Top, view.ViewMode);
        Native.HC_KSet_View_Rendering_Options(view.InternalViewMVO, HRenderMode.HRM_HIDDEN_LINE);
        Assert.Equal(Hoops3d.RenderType.Outline, view.RenderMode);
        Native.HC_KSet_View_Rendering_Options(view.InternalViewMVO, HRenderMode.HRM_PHONG);
        Assert.Equal(Hoops3d.RenderType.Unknown, view.RenderMode);
        Native.HC_KSet_Axis_Control(view.InternalViewMVO, AxisMode.HAX_SHOW_THREE_AXES);
        Assert.True(view.AxisVisible);
    }

    [Fact]
    public void CullingAndLodSettings()
    {
        using var view = NewView();
        view.EnableConstantFrameRate(true, 20);
        view.EnableOcclusionCulling(true);
        view.SetCullingThreshold(7);
        view.SetLodMode(true);
        view.SetLodThreshold(3);
        Assert.True(Native.HC_KShow_View_Culling_Method(view.InternalViewMVO));
        Assert.True(Native.HC_KShow_View_Simple_Occlusion_Culling(view.InternalViewMVO));
        Assert.Equal(7, view.GetCullingThreshold());
        Assert.True(view.GetLodMode());
        Assert.Equal(3, view.GetLodThreshold());
    }

    [Fact]
    public void CameraAnimationAndSmoothTransition()
    {
        using var view = NewView();
        view.AnimateCamera = true;
        Assert.True(view.AnimateCamera);
        view.StartCamera();
        Assert.True(Native.HC_KShow_View_Smooth_Transition(view.InternalViewMVO));
        view.StopCamera();
        Assert.False(Native.HC_KShow_View_Smooth_Transition(view.InternalViewMVO));
    }

    [Fact]
    public void FitPutsTheSegmentInTheMiddleOfTheView()
    {
        using var view = NewView();
        Segment part = Child(view.Model, "part");
        part.InsertLine(new Point3(10, 20, 30), new Point3(14, 20, 30));
        view.Fit(part);
        Point3 centre = view.View.WorldToWindow(new Point3(12, 20, 30));
        Assert.Equal(0, centre.x, 3);
        Assert.Equal(0, centre.y, 3);
        Assert.Equal(4, Math.Min(view.View.Camera.Width, view.View.Camera.Height), 3);

        // A window rectangle around the line's end: the end moves to the middle, the field halves.
        Point3 end = view.View.WorldToWindow(new Point3(14, 20, 30));
        view.Fit(new Rect(end.x - 0.5f, end.x + 0.5f, end.y - 0.5f, end.y + 0.5f));
        end = view.View.WorldToWindow(new Point3(14, 20, 30));
        Assert.Equal(0, end.x, 3);
        Assert.Equal(0, end.y, 3);
        Assert.Equal(2, Math.Min(view.View.Camera.Width, view.View.Camera.Height), 3);

        Point3 target = view.View.Camera.Target;
        view.Fit(new BoundingSphere(Point3.Invalid, 1));
        Assert.Equal(target, view.View.Camera.Target);
    }

    [Fact]
    public void UpdateCountsOneRedraw()
    {
        using var view = NewView();
        int before = Native.HC_Show_Update_Count();
        view.Update(view.Model);
        Assert.Equal(before + 1, Native.HC_Show_Update_Count());
    }

    [Fact]
    public void SaveThenLoadGivesTheSameScene()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        using var view = NewView();
        using var other = NewView();
        Segment a = Child(view.Model, "a");
        a.InsertLine(Point3.Zero, new Point3(1, 1, 1));
        a.InsertMarker(new Point3(2, 0, 0));
        Child(a, "b").InsertCircle(Point3.Zero, 1.0);
        try
        {
            Assert.True(view.Save(file));
            Assert.True(other.Load(file));
        }
        finally { File.Delete(file); }
        Segment a2 = other.Model.Children.Single();
        Assert.Equal("a", a2.Name);
        Assert.Equal(2, a2.GeometryCount);
        Assert.IsType<Circle>(a2.Children.Single().Geometries.Single());
        Assert.False(other.Load(file));
    }

    [Fact]
    public void PrintRecordsTheJob()
    {
        using var view = NewView();
        Assert.True(view.Print("job", true));
        Assert.Equal(1, Native.HC_KShow_Print_Count(view.InternalViewMVO));
    }

    [Fact]
    public void ComputeSelectionGivesTheNearestFirst()
    {
        using var view = NewView();
        Segment far = Child(view.Model, "far"), near = Child(view.Model, "near");
        far.InsertCircle(new Point3(0, 0, 3), 1.0);
        near.InsertCircle(new Point3(0, 0, -1), 0.5);

        var picked = view.ComputeSelection(view.Model, new Point2(0, 0));
        Assert.Equal(new[] { "near", "far" }, picked.Select(s => s.segment.Name));
        Assert.False(view.IsSelectionCubeSegment(picked[0]));
        Assert.Empty(view.ComputeSelection(view.Model, new Point2(-0.9f, -0.9f)));
        view.ClearCubeHighlight();
    }

    [Fact]
    public void ShowBoundsAndShellSelectionSwitchOnAndOff()
    {
        using var view = NewView();
        Segment part = Child(view.Model, "part");
        view.ShowBounds(part, true);
        Assert.True(Native.HC_KShow_Net_View_Operator_Control(view.InternalViewMVO, part.KeyId));
        view.ShowBounds(part, false);
        Assert.False(Native.HC_KShow_Net_View_Operator_Control(view.InternalViewMVO, part.KeyId));
        view.BeginShellSelection();
        Assert.True(Native.HC_KShow_Shell_Selection(view.InternalViewMVO));
        view.EndShellSelection();
        Assert.False(Native.HC_KShow_Shell_Selection(view.InternalViewMVO));
    }

    [Fact]
    public void DisposeDeletesTheViewOnce()
    {
        var view = NewView();
        long scene = view.Scene.KeyId;
        view.Dispose();
        Assert.True(view.InternalViewMVO == null);
        Module1.HC_Show_Key_Type(scene, out string type);
        Assert.Equal("invalid", type);
        view.Dispose();
    }
}

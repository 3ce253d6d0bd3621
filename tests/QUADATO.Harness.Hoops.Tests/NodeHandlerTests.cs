/*
 * Checks NodeHandlerImpl, which works on keys or on the segment that is currently open: Open and
 * Close, or the disposable from OpenD, bracket the setter and create calls. Each test builds its
 * own root segment, and results are read back through Segment properties or direct Module1
 * queries.
 */
using System;
using System.Linq;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

public class NodeHandlerTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets a fresh handler.
    /// </summary>
    private readonly NodeHandlerImpl _nodes = new NodeHandlerImpl();

    private static Segment NewRoot() => new Segment("/t_" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void CreateFindsOrCreatesOneSegment()
    {
        var root = NewRoot();
        long key = _nodes.Create(root.KeyId, "node");
        // Create is find-or-create: the same parent and name give the same key.
        Assert.Equal(key, _nodes.Create(root.KeyId, "node"));
        // Disposing the result of OpenD closes the segment, so CreateInOpenSegment here makes
        // "inner" under node.
        using (_nodes.OpenD(key))
        {
            long inner = _nodes.CreateInOpenSegment("inner");
            Assert.Equal(key, new Segment(inner).Parent.KeyId);
        }
        // Only node is a direct child; inner lies one level below it.
        Assert.Single(root.Children);
    }

    [Fact]
    public void SettersActOnTheOpenSegmentAndNullUnsets()
    {
        var root = NewRoot();
        // The setters act only on the segment opened here, until Close.
        _nodes.Open(root.KeyId);
        _nodes.SetColor("red");
        _nodes.SetVisibility("faces=off");
        _nodes.SetLineWeight("2");
        _nodes.SetTextAlignment("^*");
        _nodes.SetRenderingOptions("hidden line removal");
        _nodes.Close();
        Assert.Equal("red", root.Color);
        Assert.Equal("off", root.get_VisibilityOption("faces"));
        Assert.Equal(2, root.LineWeight);
        Assert.Equal("^*", root.TextAlignment);
        Assert.NotNull(root.RenderingOptions);

        _nodes.Open(root.KeyId);
        // Null unsets the colour, and an empty string unsets the rendering options.
        _nodes.SetColor(null);
        _nodes.SetRenderingOptions("");
        _nodes.Close();
        Assert.Null(root.Color);
        Assert.Null(root.RenderingOptions);
    }

    [Fact]
    public void CreateStyleOverwritesAndSetStyleApplies()
    {
        var root = NewRoot();
        var library = new Segment(root.Path + "/styles");
        long first = _nodes.CreateStyle(library.KeyId, "s", "red", "faces=off", null);
        // Reusing the name overwrites the style, and the null visibility clears the earlier value
        // instead of keeping it.
        long second = _nodes.CreateStyle(library.KeyId, "s", "blue", null, null);
        Assert.Equal(first, second);
        var style = new Segment(second);
        Assert.Equal("blue", style.Color);
        Assert.Null(style.Visibility);

        var target = new Segment(root.Path + "/target");
        _nodes.Open(target.KeyId);
        // SetStyle returns the key of a style reference in the open segment.
        long styleRef = _nodes.SetStyle(second);
        _nodes.Close();
        Module1.HC_Show_Key_Type(styleRef, out string type);
        Assert.Equal("style", type);
    }

    [Fact]
    public void SetTransformReplacesTheMatrix()
    {
        var root = NewRoot();
        root.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        _nodes.Open(root.KeyId);
        _nodes.SetTransform(new Vector3(5, 0, 0), new Vector3(0, 0, 0), new Vector3(1, 1, 1));
        // The second call replaces the first. The line from x 0 to 1, rotated 90° about z and
        // scaled 2, runs along y with length 2, then is moved to x 7.
        _nodes.SetTransform(new Vector3(7, 0, 0), new Vector3(0, 0, 90), new Vector3(2, 2, 2));
        _nodes.Close();
        var box = root.BoundingBox;
        Assert.Equal(7, box.Min.x, 3);
        Assert.Equal(7, box.Max.x, 3);
        Assert.Equal(2, box.Max.y - box.Min.y, 3);

        _nodes.Open(root.KeyId);
        // Row-major matrix with the translation (0,3,0) in the last row; it replaces the earlier
        // rotation and scale.
        _nodes.SetTransform(HMatrix.FromArray(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 3, 0, 1 }));
        _nodes.Close();
        Assert.Equal(3, root.BoundingBox.Min.y, 3);
    }

    [Fact]
    public void KeysAreMovedReferencedAndDeleted()
    {
        var root = NewRoot();
        var a = new Segment(root.Path + "/a");
        var b = new Segment(root.Path + "/b");
        var line = a.InsertLine(new Point3(0, 0, 0), new Point3(1, 0, 0));
        // The reference puts the line into b without moving it, so a contents search of b filtered
        // on references finds one item.
        _nodes.ReferenceGeometry(line.KeyId, b.KeyId);
        using (var path = new StringPtr(b.Path))
        using (var filter = new StringPtr("references"))
        {
            Module1.HC_Begin_Contents_Search(path.ToCharPointer(), filter.ToCharPointer());
            Assert.True(Module1.HC_Find_Contents(out _, out _));
            Module1.HC_End_Contents_Search();
        }

        // Moving keeps the key but changes the path.
        _nodes.Move(a.KeyId, b.KeyId);
        Assert.Equal(b.Path + "/a", a.Path);
        _nodes.Delete(a.KeyId);
        Assert.Single(root.Children);
        // After Delete the key no longer names a segment.
        Assert.False(a.IsSegment());
    }
}

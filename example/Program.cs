/*
 * Runs an end-to-end pass through the Hoops3d wrapper: it builds two segments under one view's
 * model, sets a perspective camera, fits, redraws and picks at the window centre. It then saves
 * the scene to a temporary file, loads that file into a second view and lists each loaded child
 * with its geometry count. It returns 0 on success and 1 as soon as save or load reports false.
 */
using System;
using System.IO;
using QUADATO.Harness.Hoops;
using QUADATO.Harness.MathLib;

namespace Example
{
    /// <summary>
    /// Builds a small scene in a view, fits and picks it, saves it, loads it into a second view
    /// and prints what came back.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // Guid.NewGuid in "N" format gives 32 hex digits without dashes, so each run writes
            // its own file in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), "quadato-example-" + Guid.NewGuid().ToString("N") + ".txt");

            // No real window here: any non-zero handle stands for one.
            using (var view = new Hoops3d(new IntPtr(1)))
            using (var second = new Hoops3d(new IntPtr(2)))
            {
                // Runs before the scene is built, because parts includes Hoops3d.primitives.boxC
                // below.
                Hoops3d.InitPrimitives();

                // parts and floor are constructed while the model is open, and the model is closed
                // again before anything is inserted into them.
                Segment model = view.Model;
                model.Open();
                Segment parts = new Segment("parts");
                Segment floor = new Segment("floor");
                model.Close();

                // A primitive shared through an include, plus a few geometries of our own.
                parts.InsertInclude(Hoops3d.primitives.boxC);
                parts.InsertLine(new Point3(-1, 0, 0), new Point3(1, 0, 0));
                parts.InsertCircle(new Point3(0, 0, 0), 0.75);
                parts.InsertText(new Point3(0, 1, 0), "box");
                parts.Color = "faces=light orange, lines=blue, text=black";
                floor.InsertPolygon(new[] { new Point3(-2, -1, -2), new Point3(2, -1, -2), new Point3(2, -1, 2), new Point3(-2, -1, 2) });
                floor.Color = "faces=grey";

                Segment viewSegment = view.View;
                viewSegment.Camera.Position = new Point3(0, 2, -8);
                viewSegment.Camera.Target = new Point3(0, 0, 0);
                viewSegment.Camera.Up = new Vector3(0, 1, 0);
                view.Projection = Hoops3d.ProjectionType.Perspective;

                view.Fit(model);
                view.Update(model);

                Console.WriteLine("Picked at the window centre:");
                // (0, 0) is the middle of the window in the view's own coordinates, which is why
                // the heading says centre.
                foreach (Selection selection in view.ComputeSelection(model, new Point2(0, 0)))
                    Console.WriteLine("  " + selection.segment.Path);

                if (!view.Save(file))
                {
                    Console.WriteLine("Save failed");
                    return 1;
                }

                if (!second.Load(file))
                {
                    Console.WriteLine("Load failed");
                    return 1;
                }

                Console.WriteLine("Loaded into the second view:");
                foreach (Segment child in second.Model.Children)
                    Console.WriteLine("  {0}: {1} geometries", child.Name, child.GeometryCount);
            }

            // Runs after the using block, so both views are disposed before the file is removed.
            File.Delete(file);
            return 0;
        }
    }
}

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;
using h;
using System;
using System.Linq;

namespace QUADATO.Harness.Hoops
{
    /// <summary>
    /// Implementation of GeometryHandler for HOOPS
    /// </summary>
    public partial class GeometryHandlerImpl
    {
        /**
         * Include a segment/geometry key in an open HOOPS segment
         * @param include Segment/Geometry key to include
         * @return The new key of the included segment/geometry
         */
        public long IncludeGeomPrimitive(long include)
        {
            // Inserts into the currently open segment; the include shares the target, so later
            // edits to the target show through.
            return Module1.HC_Include_Segment_By_Key(include);
        }

        /**
         * Create a line in an open HOOPS segment
         * @param x1 X position of start
         * @param y1 Y position of start
         * @param z1 Z position of start
         * @param x2 X position of end
         * @param y2 Y position of end
         * @param z2 Z position of end
         * @param width Width of line
         * @return The new key of the line
         */
        public unsafe long CreateLine(float x1, float y1, float z1, float x2, float y2, float z2, String width)
        {
            // The weight is set on the open segment, not on the line alone, so every later line in
            // that segment uses it as well.
            using (var widthNative = new StringPtr(width)) 
            {
                Module1.HC_Set_Variable_Line_Weight(widthNative.ToCharPointer());
            }
            return Module1.HC_Insert_Line(x1, y1, z1, x2, y2, z2);
        }

        /**
         * Create a marker
         * @param x X position
         * @param y Y position
         * @param z Z position 
         * @return The new key of the marker
         */
        public long CreateMarker(float x, float y, float z)
        {
            return Module1.HC_Insert_Marker(x, y, z);
        }

        /**
         * Create a shell from geometry
         * @param geometryID Key to geometry to make shell from
         * @param options Options string for HC_Generate_Shell_From_Geometry call
         * @return The new key of the shell
         */
        public unsafe long InsertShellGeometry(long geometryID, String options)
        {
            using (var optionsNative = new StringPtr(options))
            {
                // Generate in the currently open segment
                return Module1.HC_Generate_Shell_From_Geometry(geometryID, optionsNative.ToCharPointer());
            }
        }

        /**
         * Create a light weight polyline from a list of 
         * points and arcs
         * @param id ID of the LWPolyline being made (used as the name of its segment)
         * @param points Coordinates of multiple LWPolylines
         * @param arcvals Contains arc center, radius and start/end angles
         * @return The new key of the segment holding the polyline
         */
        public unsafe long InsertLWPolyline(String id, Point3[][] points, ArcVals[] arcvals)
        {
            long result;
            using (var idNative = new StringPtr(id))
            {
                // The segment stays open while arcs and polylines are inserted, so they all become
                // its children; it is closed before returning.
                result = Module1.HC_Open_Segment(idNative.ToCharPointer());
            }

            for (int i = 0; i < arcvals.Length; i++)
            {
                ArcVals arcval = arcvals[i];
                InsertArc(arcval.Center, arcval.Radius, arcval.Start, arcval.End);
            }

            for (int i = 0; i < points.Length; i++)
            {
                Point3[] lwpoints = points[i];
                // Runs with fewer than two points are skipped because a polyline needs at least
                // two points.
                if (lwpoints.Length > 1)
                {
                    InsertPolyline(lwpoints);
                }
            }
            Module1.HC_Close_Segment();
            return result;
        }

        public long InsertMarker(Point3 center)
        {
            // Inserts into the currently open segment.
            return Module1.HC_Insert_Marker(center.x, center.y, center.z);
        }

        public long InsertArc(Point3 center, float radius, double start, double end)
        {
            // Builds the major and minor axis endpoints radius away along X and Y, so the
            // elliptical arc is a circle; for example, center (1,2,0) with radius 3 gives (4,2,0)
            // and (1,5,0).
            var minorOffset = new Point3(0, radius, 0.0f);
            var minor = center + minorOffset;
            var majorOffset = new Point3(radius, 0, 0);
            Point3 major = center + majorOffset;
            return InsertEllipticalArc(center, major, minor, start, end);
        }

        public long InsertRadialGrid(Point3 center, Point3 ref1, Point3 ref2, int circleCount, int wedgeCount)
        {
            return InsertGrid("radial", center, ref1, ref2, circleCount, wedgeCount);
        }

        public long InsertRectangularGrid(Point3 center, Point3 ref1, Point3 ref2, int count1, int count2)
        {
            return InsertGrid("quadrilateral", center, ref1, ref2, count1, count2);
        }

        public long InsertAnnotation(string text, Point3 position, Point3 target, Hoops3d hoops3d)
        {
            // A zero size gives the annotation the default font.
            return InsertMeasure(text, position, target, 0f, hoops3d, "annotation");
        }


        /**
         * Define a texture
         * @param name name of texture
         * @param options texture options
         * @return none
         */
        public unsafe void DefineTexture(String name, string options)
        {
            // Both native strings live until the end of the block, so the pointers stay valid for
            // the whole call.
            using (var optionsNative = new StringPtr(options))
            using (var nameNative = new StringPtr(name)) 
            {
                Module1.HC_Define_Texture(nameNative.ToCharPointer(), optionsNative.ToCharPointer());
            }
        }

        /**
         * Delete a segment and all of its children
         * @param key Key of the segment to delete
         * @return none
         */
        public void Delete(long key)
        {
            // Deleting removes children as well, so keys inside the segment become invalid.
            Module1.HC_Delete_By_Key(key);
        }


    }
}

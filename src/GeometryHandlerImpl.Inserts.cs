using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.Styling;

namespace QUADATO.Harness.Hoops
{
    public partial class GeometryHandlerImpl
    {
        /**
         * Create a polyline in the open segment
         * @param points Points of the polyline, in order
         * @return The new key of the polyline
         */
        public long InsertPolyline(Point3[] points)
        {
            return Module1.HC_Insert_Polyline(points.Length, ToFloats(points));
        }

        /**
         * Create an elliptical arc in the open segment
         * @param center Centre of the ellipse
         * @param major End point of the major axis
         * @param minor End point of the minor axis
         * @param start Start of the arc, as a fraction of the way around the ellipse (0..1)
         * @param end End of the arc, as a fraction of the way around the ellipse (0..1)
         * @return The new key of the arc
         */
        public long InsertEllipticalArc(Point3 center, Point3 major, Point3 minor, double start, double end)
        {
            return Module1.HC_Insert_Elliptical_Arc(ToFloats(center), ToFloats(major), ToFloats(minor), (float)start, (float)end);
        }

        /**
         * Create a grid in the open segment
         * @param type "quadrilateral" or "radial"
         * @param origin Origin of the grid
         * @param ref1 First reference point
         * @param ref2 Second reference point
         * @param count1 Count along the first reference
         * @param count2 Count along the second reference
         * @return The new key of the grid
         */
        public unsafe long InsertGrid(string type, Point3 origin, Point3 ref1, Point3 ref2, int count1, int count2)
        {
            using (var typeNative = new StringPtr(type))
            {
                return Module1.HC_Insert_Grid(typeNative.ToCharPointer(), ToFloats(origin), ToFloats(ref1), ToFloats(ref2), count1, count2);
            }
        }

        /**
         * Create a measure annotation in the open segment
         * @param text Text of the annotation
         * @param position Where the text stands
         * @param target Point the annotation line leads to
         * @param size Font size in points; 0 or less takes the default font
         * @param hoops3d View the annotation belongs to (not needed to build it)
         * @param kind Kind of annotation (not needed to build it)
         * @return The key of the segment holding the annotation
         */
        public unsafe long InsertMeasure(string text, Point3 position, Point3 target, float size, Hoops3d hoops3d, string kind)
        {
            Segment openSegment;
            // "." names the open segment, so this finds it without creating anything.
            using (var dot = new StringPtr("."))
            {
                openSegment = new Segment(Module1.HC_Create_Segment(dot.ToCharPointer()));
            }

            FlexFont font = size > 0 ? new FlexFont(FlexFont.Default.Name, size) : FlexFont.Default;
            var measure = new Measure(openSegment, text, position, target, font);
            return measure.KeyId;
        }

        private static float[] ToFloats(Point3 point)
        {
            return new[] { point.x, point.y, point.z };
        }

        private static float[] ToFloats(Point3[] points)
        {
            var result = new float[points.Length * 3];
            for (int i = 0; i < points.Length; i++)
            {
                result[3 * i] = points[i].x;
                result[3 * i + 1] = points[i].y;
                result[3 * i + 2] = points[i].z;
            }
            return result;
        }
    }
}

namespace QUADATO.Harness.Hoops
{
    using System;
    using System.Collections.Generic;
    using global::QUADATO.Harness.Interop;

    using QUADATO.Harness.MathLib;
    using QUADATO.Harness.MathLib.Geometries;

    /// <summary>
    /// The segment's place in the tree, its contents, coordinates and bounds.
    /// </summary>
    public partial class Segment
    {
        /// <summary>
        /// Gets the full path of the segment ("/" for the root).
        /// </summary>
        public string Path
        {
            get
            {
                string path;
                HC_Show_Segment(_key, out path);
                return path;
            }
        }

        /// <summary>
        /// Gets the child segments, in the order they were made.
        /// </summary>
        public IEnumerable<Segment> Children
        {
            get
            {
                var children = new List<Segment>();
                foreach (var item in FindContents(Path, "segments"))
                    children.Add(new Segment(item.Item2));
                return children;
            }
        }

        /// <summary>
        /// Gets the geometries of this segment (not of its children), each as its typed wrapper.
        /// </summary>
        public List<Geometry> Geometries
        {
            get
            {
                var geometries = new List<Geometry>();
                foreach (var item in FindContents(Path, "geometry"))
                {
                    var geometry = Geometry.FromKey(item.Item2);
                    if (geometry != null)
                        geometries.Add(geometry);
                }
                return geometries;
            }
        }

        /// <summary>
        /// Maps a point from one coordinate system to another ("world", "viewpoint", "local window",
        /// "outer window", "local pixels") as seen from this segment; invalid when the engine cannot.
        /// </summary>
        private Point3 ComputeCoordinates(Point3 point, string inSystem, string outSystem)
        {
            var inPosition = new[] { point.x, point.y, point.z };
            var outPosition = new float[3];
            bool done;
            using (StringPtr path = Path)
            using (StringPtr i = inSystem)
            using (StringPtr o = outSystem)
                done = HC_Compute_Coordinates(path, i, inPosition, o, outPosition);
            return done ? new Point3(outPosition[0], outPosition[1], outPosition[2]) : Point3.Invalid;
        }

        /// <summary>
        /// The box around the geometry here and below, in this segment's own coordinates; invalid
        /// when there is no geometry.
        /// </summary>
        private Box ComputeBoundingBoxLocal()
        {
            var min = new float[3];
            var max = new float[3];
            bool found;
            using (StringPtr path = Path)
                found = HC_Compute_Circumcuboid(path, min, max);
            if (!found)
                return new Box(Point3.Invalid, Point3.Invalid);
            return new Box(new Point3(min[0], min[1], min[2]), new Point3(max[0], max[1], max[2]));
        }

        /// <summary>
        /// The local box moved through this segment's own modelling matrix and boxed again.
        /// </summary>
        private Box ComputeBoundingBox()
        {
            Box local = ComputeBoundingBoxLocal();
            if (!local.IsValid())
                return local;

            var m = new float[16];
            using (StringPtr path = Path)
                HC_QShow_Modelling_Matrix(path, m);

            var min = new Point3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Point3(float.MinValue, float.MinValue, float.MinValue);
            for (int corner = 0; corner < 8; corner++)
            {
                float x = (corner & 1) == 0 ? local.Min.x : local.Max.x;
                float y = (corner & 2) == 0 ? local.Min.y : local.Max.y;
                float z = (corner & 4) == 0 ? local.Min.z : local.Max.z;

                // Row vectors: p' = p * M, translation in elements 12..14.
                float tx = x * m[0] + y * m[4] + z * m[8] + m[12];
                float ty = x * m[1] + y * m[5] + z * m[9] + m[13];
                float tz = x * m[2] + y * m[6] + z * m[10] + m[14];
                float w = x * m[3] + y * m[7] + z * m[11] + m[15];
                if (w != 0 && w != 1)
                {
                    tx /= w;
                    ty /= w;
                    tz /= w;
                }

                min = new Point3(Math.Min(min.x, tx), Math.Min(min.y, ty), Math.Min(min.z, tz));
                max = new Point3(Math.Max(max.x, tx), Math.Max(max.y, ty), Math.Max(max.z, tz));
            }
            return new Box(min, max);
        }

        /// <summary>
        /// The sphere around the geometry here and below, in this segment's own coordinates;
        /// invalid when there is no geometry.
        /// </summary>
        private QUADATO.Harness.MathLib.Geometries.Sphere ComputeBoundingSphereLocal()
        {
            var center = new float[3];
            float radius;
            bool found;
            using (StringPtr path = Path)
                found = HC_Compute_Circumsphere(path, center, out radius);
            if (!found)
                return new QUADATO.Harness.MathLib.Geometries.Sphere(Point3.Invalid, float.NaN);
            return new QUADATO.Harness.MathLib.Geometries.Sphere(new Point3(center[0], center[1], center[2]), radius);
        }

        /// <summary>
        /// The sphere around <see cref="BoundingBox"/>: its centre, and half its diagonal as radius.
        /// </summary>
        private QUADATO.Harness.MathLib.Geometries.Sphere ComputeBoundingSphere()
        {
            Box box = ComputeBoundingBox();
            if (!box.IsValid())
                return new QUADATO.Harness.MathLib.Geometries.Sphere(Point3.Invalid, float.NaN);
            var center = new Point3((box.Min.x + box.Max.x) / 2, (box.Min.y + box.Max.y) / 2, (box.Min.z + box.Max.z) / 2);
            float radius = new Vector3(box.Min, box.Max).Length() / 2;
            return new QUADATO.Harness.MathLib.Geometries.Sphere(center, radius);
        }
    }
}

using System;
using System.Collections.Generic;
using QUADATO.Harness.MathLib.DataHolders;


namespace QUADATO.Harness.MathLib.Geometries
{
    /// <summary>
    /// Builds simple shapes as shell data: points and a face list in the engine's form (for each
    /// face, its vertex count, then that many vertex indices). Faces wind counter-clockwise seen
    /// from outside, and the solids are closed.
    /// </summary>
    public static class Primitives
    {
        /// <summary>
        /// An axis-aligned box between two corners: 8 points, 6 quads.
        /// </summary>
        public static void CreateBox(Point3 min, Point3 max, ref Point3[] positions, ref int[] indices)
        {
            float x0 = Math.Min(min.x, max.x), x1 = Math.Max(min.x, max.x);
            float y0 = Math.Min(min.y, max.y), y1 = Math.Max(min.y, max.y);
            float z0 = Math.Min(min.z, max.z), z1 = Math.Max(min.z, max.z);

            // Point i has x1 when bit 0 is set, y1 for bit 1, z1 for bit 2.
            positions = new Point3[8];
            for (int i = 0; i < 8; i++)
                positions[i] = new Point3((i & 1) != 0 ? x1 : x0, (i & 2) != 0 ? y1 : y0, (i & 4) != 0 ? z1 : z0);

            indices = new[]
            {
                4, 0, 2, 3, 1,  // -z
                4, 4, 5, 7, 6,  // +z
                4, 0, 1, 5, 4,  // -y
                4, 2, 6, 7, 3,  // +y
                4, 0, 4, 6, 2,  // -x
                4, 1, 3, 7, 5   // +x
            };
        }

        /// <summary>
        /// A width x height rectangle centred at the origin in the XY plane, facing +Z: one quad,
        /// with texture coordinates (0,0) to (1,1).
        /// </summary>
        public static void CreatePlane(float width, float height, ref Point3[] positions, ref int[] indices, ref TCoord[] tcoords)
        {
            float w = width / 2, h = height / 2;
            positions = new[]
            {
                new Point3(-w, -h, 0),
                new Point3(w, -h, 0),
                new Point3(w, h, 0),
                new Point3(-w, h, 0)
            };
            indices = new[] { 4, 0, 1, 2, 3 };
            tcoords = new[]
            {
                new TCoord(0, 0),
                new TCoord(1, 0),
                new TCoord(1, 1),
                new TCoord(0, 1)
            };
        }

        /// <summary>
        /// A flat pin in the XY plane, facing +Z, whose tip is at the origin: a triangle from the
        /// tip up to y = tipHeight, topped by a width (centred on x = 0) by headHeight rectangle
        /// from y = tipHeight to y = tipHeight + headHeight. Texture coordinates map the pin's
        /// bounds to (0,0)..(1,1).
        /// </summary>
        public static void CreateFlatPin(float width, float headHeight, float tipHeight, ref Point3[] positions, ref int[] indices, ref TCoord[] tcoords)
        {
            float w = width / 2, top = tipHeight + headHeight;
            positions = new[]
            {
                new Point3(0, 0, 0),
                new Point3(w, tipHeight, 0),
                new Point3(w, top, 0),
                new Point3(-w, top, 0),
                new Point3(-w, tipHeight, 0)
            };
            indices = new[]
            {
                3, 0, 1, 4,
                4, 4, 1, 2, 3
            };
            tcoords = new TCoord[positions.Length];
            for (int i = 0; i < positions.Length; i++)
                tcoords[i] = new TCoord(width != 0 ? (positions[i].x + w) / width : 0.5f, top != 0 ? positions[i].y / top : 0);
        }

        /// <summary>
        /// A cone along +Z: base disc of the given radius at z = 0, apex at z = height.
        /// </summary>
        public static void CreateCone(float radius, float height, int strips, ref Point3[] positions, ref int[] indices)
        {
            Lathe(new[] { radius, 0f }, new[] { 0f, height }, strips, out positions, out indices);
        }

        /// <summary>
        /// A capped cylinder along +Z from z = 0 to z = height.
        /// </summary>
        public static void CreateCylinder(float radius, float height, int strips, ref Point3[] positions, ref int[] indices)
        {
            Lathe(new[] { radius, radius }, new[] { 0f, height }, strips, out positions, out indices);
        }

        /// <summary>
        /// The half sphere z &gt;= 0 around the origin, closed by its base disc.
        /// </summary>
        public static void CreateHemisphere(float radius, int strips, ref Point3[] positions, ref int[] indices)
        {
            // A quarter turn from the equator to the pole, with about the angular step used around.
            int rings = Math.Max(2, (Math.Max(strips, 3) + 3) / 4);
            var radii = new float[rings + 1];
            var heights = new float[rings + 1];
            for (int k = 0; k <= rings; k++)
            {
                double phi = Math.PI / 2 * k / rings;
                radii[k] = k == rings ? 0 : (float)(radius * Math.Cos(phi));
                heights[k] = (float)(radius * Math.Sin(phi));
            }
            Lathe(radii, heights, strips, out positions, out indices);
        }

        /// <summary>
        /// A sphere around the origin with outward unit normals per point; subdivisions (1 = the
        /// coarsest) sets the detail: 4 * subdivisions + 2 bands from pole to pole, twice as many
        /// segments around.
        /// </summary>
        public static void CreateSphere(float radius, int subdivisions, ref Point3[] positions, ref int[] indices, ref Vector3[] normals)
        {
            int bands = 4 * Math.Max(1, subdivisions) + 2;
            var radii = new float[bands + 1];
            var heights = new float[bands + 1];
            for (int k = 0; k <= bands; k++)
            {
                double phi = -Math.PI / 2 + Math.PI * k / bands;
                radii[k] = k == 0 || k == bands ? 0 : (float)(radius * Math.Cos(phi));
                heights[k] = k == 0 ? -radius : k == bands ? radius : (float)(radius * Math.Sin(phi));
            }
            Lathe(radii, heights, 2 * bands, out positions, out indices);

            normals = new Vector3[positions.Length];
            for (int i = 0; i < positions.Length; i++)
                normals[i] = positions[i].ToVector3().ToNormalized();
        }

        /// <summary>
        /// A closed barrel along +Z from z = 0 to z = 2 * radius: the ends have the given radius
        /// and the middle bulges to 1.2 times it.
        /// </summary>
        public static void CreateBarrel(float radius, int strips, ref Point3[] positions, ref int[] indices)
        {
            const int rings = 4;
            var radii = new float[rings + 1];
            var heights = new float[rings + 1];
            for (int k = 0; k <= rings; k++)
            {
                double t = (double)k / rings;
                radii[k] = (float)(radius * (1 + 0.2 * Math.Sin(Math.PI * t)));
                heights[k] = (float)(2 * radius * t);
            }
            Lathe(radii, heights, strips, out positions, out indices);
        }

        // Turns a profile about the Z axis. Rings go from bottom to top (heights increasing); a ring
        // of radius 0 is a single pole point, and an end ring with a radius is closed by a fan
        // around a centre point.
        private static void Lathe(float[] radii, float[] heights, int strips, out Point3[] positions, out int[] indices)
        {
            int n = Math.Max(3, strips);
            int count = radii.Length;
            var points = new List<Point3>();
            var faces = new List<int>();
            var start = new int[count];

            for (int k = 0; k < count; k++)
            {
                start[k] = points.Count;
                if (radii[k] == 0)
                {
                    points.Add(new Point3(0, 0, heights[k]));
                    continue;
                }
                for (int j = 0; j < n; j++)
                {
                    double angle = 2 * Math.PI * j / n;
                    points.Add(new Point3((float)(radii[k] * Math.Cos(angle)), (float)(radii[k] * Math.Sin(angle)), heights[k]));
                }
            }

            for (int k = 0; k + 1 < count; k++)
            {
                bool lowPole = radii[k] == 0, highPole = radii[k + 1] == 0;
                if (lowPole && highPole)
                    continue;
                for (int j = 0; j < n; j++)
                {
                    int j1 = (j + 1) % n;
                    if (lowPole)
                        faces.AddRange(new[] { 3, start[k], start[k + 1] + j1, start[k + 1] + j });
                    else if (highPole)
                        faces.AddRange(new[] { 3, start[k] + j, start[k] + j1, start[k + 1] });
                    else
                        faces.AddRange(new[] { 4, start[k] + j, start[k] + j1, start[k + 1] + j1, start[k + 1] + j });
                }
            }

            if (radii[0] != 0)
            {
                int centre = points.Count;
                points.Add(new Point3(0, 0, heights[0]));
                for (int j = 0; j < n; j++)
                    faces.AddRange(new[] { 3, centre, start[0] + (j + 1) % n, start[0] + j });
            }
            if (radii[count - 1] != 0)
            {
                int centre = points.Count;
                points.Add(new Point3(0, 0, heights[count - 1]));
                for (int j = 0; j < n; j++)
                    faces.AddRange(new[] { 3, centre, start[count - 1] + j, start[count - 1] + (j + 1) % n });
            }

            positions = points.ToArray();
            indices = faces.ToArray();
        }
    }
}

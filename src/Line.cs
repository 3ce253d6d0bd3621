/*
 * Wraps a native line as point geometry with two endpoints, which are read from and written to the
 * native line as six floats.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //-------------------------
    //   QUADATO.Harness.Hoops.Line
    //-------------------------
    #region Line

    public partial class Line : PointGeometry
    {
        #region Constructors

        public Line(Int64 key) : base(key) { Debug.Assert(IsLine()); if (!IsLine()) _key = -1; }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Each endpoint getter fetches all six coordinates, with the start in 0–2 and the end in
        /// 3–5. Each setter first reads the other endpoint, because the edit call always takes
        /// both.
        /// </summary>
        public Point3 Start { get { float[] p; Module1.HC_Show_Line(_key, out p); return new Point3(p[0], p[1], p[2]); } set { Point3 end = this.End; Module1.HC_Edit_Line(_key, value.x, value.y, value.z, end.x, end.y, end.z); } }
        public Point3 End { get { float[] p; Module1.HC_Show_Line(_key, out p); return new Point3(p[3], p[4], p[5]); } set { Point3 start = this.Start; Module1.HC_Edit_Line(_key, start.x, start.y, start.z, value.x, value.y, value.z); } }

        #endregion Properties

        #region Protected methods

        /// <summary>
        /// Makes two separate show calls, one for each endpoint.
        /// </summary>
        protected override Point3[] GetPointArray()
        {
            Point3[] points = { this.Start, this.End };

            return points;
        }

        protected override void SetPointArray(Point3[] points)
        {
            // Only the first two points are used; any extra points are ignored.
            Debug.Assert(points.Length >= 2);
            Module1.HC_Edit_Line(_key, points[0].x, points[0].y, points[0].z, points[1].x, points[1].y, points[1].z);
        }

        protected override int GetPointCount() { return 2; }

        #endregion Protected methods
    }

    #endregion Line
}

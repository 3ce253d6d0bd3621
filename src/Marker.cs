/*
 * Wraps a native marker as point geometry with exactly one point, its position.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //---------------------------
    //   QUADATO.Harness.Hoops.Marker
    //---------------------------
    #region Marker

    public partial class Marker : PointGeometry
    {
        #region Constructors

        public Marker(Int64 key) : base(key) { Debug.Assert(IsMarker()); if (!IsMarker()) _key = -1; }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Both directions go straight to the native marker, with no cached copy.
        /// </summary>
        public Point3 Position { get { float x, y, z; Module1.HC_Show_Marker(_key, out x, out y, out z); return new Point3(x, y, z); } set { Module1.HC_Edit_Marker(_key, value.x, value.y, value.z); } }

        #endregion Properties

        #region Protected methods

        /// <summary>
        /// Exposes the position as a one-element array, matching a GetPointCount of 1.
        /// </summary>
        protected override Point3[] GetPointArray()
        {
            Point3[] points = { this.Position };

            return points;
        }

        protected override void SetPointArray(Point3[] points)
        {
            // Only the first point is used; the rest are ignored.
            Debug.Assert(points.Length != 0);
            this.Position = points[0];
        }

        protected override Int32 GetPointCount() { return 1; }

        #endregion Protected methods
    }

    #endregion Marker
}

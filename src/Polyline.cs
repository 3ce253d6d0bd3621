/*
 * Wraps a native polyline key as point geometry; the constructor checks the key's kind and stores
 * -1 as the key when it is not a polyline.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //--------------------------
    //   QUADATO.Harness.Hoops.Polyline
    //--------------------------
    #region Polyline

    public class Polyline : PointGeometry
    {
        #region Constructors

        public Polyline(Int64 key) : base(key) { Debug.Assert(IsPolyline()); if (!IsPolyline()) _key = -1; }

        #endregion Constructors
    }

    #endregion Polyline
}

/*
 * Wraps a native polygon key as point geometry; the constructor checks the key's kind and stores
 * -1 as the key when it is not a polygon.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //--------------------------
    //   QUADATO.Harness.Hoops.Polygon
    //--------------------------
    #region Polygon

    public class Polygon : PointGeometry
    {
        #region Constructors

        public Polygon(Int64 key) : base(key) { Debug.Assert(IsPolygon()); if (!IsPolygon()) _key = -1; }

        #endregion Constructors
    }

    #endregion Polygon
}

/*
 * Wraps a native NURBS curve key as geometry; its constructor checks the key's kind and stores -1
 * when the key is not such a curve.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    //-----------------------------------
    //   QUADATO.Harness.Hoops.NurbsCurve
    //-----------------------------------
    #region NurbsCurve

    public class NurbsCurve : Geometry
    {
        #region Constructors

        public NurbsCurve(Int64 key) : base(key) { Debug.Assert(IsNurbsCurve()); if (!IsNurbsCurve()) _key = -1; }

        #endregion Constructors
    }

    #endregion NurbsCurve
}

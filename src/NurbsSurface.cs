/*
 * Wraps a native NURBS surface key as geometry; its constructor checks the key's kind and stores
 * -1 when the key is not such a surface.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    //--------------------------------------
    //   QUADATO.Harness.Hoops.NurbsSurface
    //--------------------------------------
    #region NurbsSurface

    public class NurbsSurface : Geometry
    {
        #region Constructors

        public NurbsSurface(Int64 key) : base(key) { Debug.Assert(IsNurbsSurface()); if (!IsNurbsSurface()) _key = -1; }

        #endregion Constructors
    }

    #endregion NurbsSurface
}

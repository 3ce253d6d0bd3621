/*
 * Wraps a native sphere key as geometry; the constructor checks its kind and stores -1 as the key
 * if it is not a sphere.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    //---------------------------
    //   QUADATO.Harness.Hoops.Sphere
    //---------------------------
    #region Sphere

    public class Sphere : Geometry
    {
        #region Constructors

        public Sphere(Int64 key) : base(key) { Debug.Assert(IsSphere()); if (!IsSphere()) _key = -1; }

        #endregion Constructors
    }

    #endregion Sphere
}

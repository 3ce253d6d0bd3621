/*
 * Wraps a native elliptical arc key as flat geometry; its constructor checks the key's kind and
 * replaces the key with -1 when that check fails.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //------------------------------------
    //   QUADATO.Harness.Hoops.EllipticalArc
    //------------------------------------
    #region EllipticalArc

    public class EllipticalArc : FlatGeometry
    {
        #region Constructors

        public EllipticalArc(Int64 key) : base(key) { Debug.Assert(IsEllipticalArc()); if (!IsEllipticalArc()) _key = -1; }

        #endregion Constructors
    }

    #endregion EllipticalArc
}

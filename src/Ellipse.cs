/*
 * Wraps a native ellipse key as flat geometry; the constructor checks the key's kind and stores -1
 * as the key when it is not an ellipse.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    //--------------------------------
    //   QUADATO.Harness.Hoops.Ellipse
    //--------------------------------
    #region Ellipse

    public class Ellipse : FlatGeometry
    {
        #region Constructors

        public Ellipse(Int64 key) : base(key) { Debug.Assert(IsEllipse()); if (!IsEllipse()) _key = -1; }

        #endregion Constructors
    }

    #endregion Ellipse
}

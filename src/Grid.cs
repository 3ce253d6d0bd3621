/*
 * Wraps a native grid key as geometry; a key of any other kind is replaced by -1 in the
 * constructor.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    //-------------------------
    //   QUADATO.Harness.Hoops.Grid
    //-------------------------
    #region Grid

    public class Grid : Geometry
    {
        #region Constructors

        public Grid(Int64 key) : base(key) { Debug.Assert(IsGrid()); if (!IsGrid()) _key = -1; }

        #endregion Constructors
    }

    #endregion Grid
}

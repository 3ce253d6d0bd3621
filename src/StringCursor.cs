/*
 * Wraps a native string cursor key as geometry; the constructor checks its kind and stores -1 as
 * the key when the check fails.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    //------------------------------
    //   QUADATO.Harness.Hoops.StringCursor
    //------------------------------
    #region StringCursor

    public class StringCursor : Geometry
    {
        #region Constructors

        public StringCursor(Int64 key) : base(key) { Debug.Assert(IsStringCursor()); if (!IsStringCursor()) _key = -1; }

        #endregion Constructors

    }

    #endregion StringCursor
}

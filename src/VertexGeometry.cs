/*
 * Base class for the vertex-based wrappers here, Mesh and Shell; its constructor checks that the
 * key is vertex geometry and stores -1 as the key otherwise.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    //------------------------------------
    //   QUADATO.Harness.Hoops.VertexGeometry
    //------------------------------------
    #region VertexGeometry

    public class VertexGeometry : Geometry
    {
        #region Constructors

        public VertexGeometry(Int64 key) : base(key) { Debug.Assert(IsVertexGeometry()); if (!IsVertexGeometry()) _key = -1; }

        #endregion Constructors
    }

    #endregion VertexGeometry
}

// Stand-in for the native 3D engine and its binding (no drawing): HPInvoke, the facade with its own overloads.
using System;
using System.Runtime.InteropServices;

namespace QUADATO.Harness.Interop
{
	/// <summary>Reaches every Module1 function; adds the overloads of its own callers.</summary>
	public class HPInvoke : Module1
	{
		/// <summary>Edits a cylinder: null arrays or a null cap keep the old value; the radius is always set.</summary>
		public static void HC_Edit_Cylinder(long key, float[] first, float[] second, float radius, string cap)
		{
			Geom g = Db.GetGeom(key, "cylinder");
			if (first != null) Array.Copy(Db.Need(first, 3, "first"), 0, g.P, 0, 3);
			if (second != null) Array.Copy(Db.Need(second, 3, "second"), 0, g.P, 3, 3);
			g.R = radius;
			if (cap != null) g.S = cap.Trim().ToLowerInvariant();
		}

		/// <summary>
		/// Inserts a circle by centre and radius. segment is 0 (the open segment) or a native segment name;
		/// center and normal are 0 (the origin, (0,0,1)) or pointers to 3 floats.
		/// </summary>
		public static long HC_QInsert_Circle_By_Radius(nint segment, nint center, float radius, nint normal)
		{
			float[] c = new float[3], n = { 0, 0, 1 };
			if (center != 0) Marshal.Copy(center, c, 0, 3);
			if (normal != 0) Marshal.Copy(normal, n, 0, 3);
			if (segment == 0) return HC_Insert_Circle_By_Radius(c, radius, n);
			HC_Open_Segment(new CharPointer(segment));
			try { return HC_Insert_Circle_By_Radius(c, radius, n); }
			finally { HC_Close_Segment(); }
		}
	}
}

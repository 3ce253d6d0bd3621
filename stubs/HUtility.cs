// Stand-in for the native 3D engine and its binding (no drawing): HUtility, the view library's helper functions.

namespace QUADATO.Harness.Interop
{
	public static class HUtility
	{
		/// <summary>Inserts into the open segment one line per vertex of the shell, from the vertex along its net normal (unit length times length).</summary>
		public static void ShowVertexNormalSegmentsForShell(long shellKey, float length)
		{
			Geom g = Db.GetGeom(shellKey, "shell", "mesh");
			float[][] normals = Module1.NetVertexNormals(g);
			for (int i = 0; i < normals.Length; i++)
			{
				float[] p = Module1.PointAt(g, i);
				float[] q = VM.Add(p, VM.Scale(VM.Norm(normals[i]), length));
				Module1.HC_Insert_Line(p[0], p[1], p[2], q[0], q[1], q[2]);
			}
		}
	}
}

// Stand-in for the native 3D engine and its binding (no drawing): the native structs and enums of the binding.
namespace QUADATO.Harness.Interop
{
	/// <summary>A view handle: unmanaged memory holding the id of a view kept by the stand-in.</summary>
	public struct HBaseView
	{
		public int id;
	}

	/// <summary>An opaque device-context handle.</summary>
	public struct HDC__
	{
		public int unused;
	}

	/// <summary>Counts over a segment tree, filled by HC_Compute_Model_Info.</summary>
	public struct HModelInfo
	{
		public int circles;
		public int circular_arcs;
		public int circular_chords;
		public int circular_wedges;
		public int cutting_planes;
		public int cylinders;
		public int distant_lights;
		public int ellipses;
		public int elliptical_arcs;
		public int faces;
		public int grids;
		public int images;
		public int infinite_lines;
		public int infinite_rays;
		public int lines;
		public int local_lights;
		public int markers;
		public int matrices;
		public int meshes;
		public int polycylinders;
		public int polygons;
		public int polylines;
		public int shells;
		public int spheres;
		public int spot_lights;
		public int string_cursors;
		public int references;
		public int texts;
		public int unknown;
		public int segments;
		public int triangles;
		public int tristrips;
		public int vertices;
	}

	public enum ProjMode
	{
		HPM_PERSPECTIVE = 0,
		HPM_ORTHOGRAPHIC = 1,
		HPM_STRETCHED = 2
	}

	public enum HViewOrientation
	{
		HVO_NONE = 0,
		HVO_FRONT,
		HVO_BACK,
		HVO_LEFT,
		HVO_RIGHT,
		HVO_TOP,
		HVO_BOTTOM,
		HVO_ISO_SW,
		HVO_ISO_SE,
		HVO_HEM_TOP,
		HVO_HEM_BOTTOM
	}

	public enum HRenderMode
	{
		HRM_WIREFRAME = 0,
		HRM_SOLID,
		HRM_HIDDEN_LINE,
		HRM_FILLED_HIDDEN_LINE,
		HRM_GOURAUD,
		HRM_PHONG
	}

	public enum AxisMode
	{
		HAX_NONE = 0,
		HAX_SHOW_THREE_AXES
	}
}

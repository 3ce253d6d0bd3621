// Stand-in for the native 3D engine and its binding (no drawing): Native, the views (HC_K*), Read/Write/Print and critical sections.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace QUADATO.Harness.Interop
{
	/*
	 * A view made by HC_KCreate_View(window, driver) has these segments:
	 *   /driver/<driver>/window<N>          HC_KShow_View_Window_Segment
	 *       view                            HC_KShow_Segment: holds the view's camera
	 *           model<id>                   HC_KShow_Views_Model (named after the view's id)
	 *           construction                HC_KShow_View_Construction
	 *           scene                       holds an include of "?Include Library/Geometry Library";
	 *                                       HC_KShow_View_Geometry returns that include's key
	 *       overwrite                       HC_KShow_Overwrite_Segment
	 *       axis                            HC_KShow_View_Axis
	 *       screen space                    HC_KShow_View_Window_Space
	 * Its pixel size is 640 x 480.
	 */
	public class Native : Module1
	{
		internal sealed class View
		{
			public int Id;
			public string Driver;
			public IntPtr DriverText;
			public long Window, ViewSeg, Model, Construction, Scene, GeometryInclude, Overwrite, Axis, WindowSpace;
			public int Width = 640, Height = 480;
			public HViewOrientation Mode = HViewOrientation.HVO_NONE;
			public HRenderMode Render = HRenderMode.HRM_SOLID;
			public AxisMode AxisMode = AxisMode.HAX_NONE;
			public bool Smooth, Animation, LodMode, Culling, Occlusion, ShellSelection;
			public int LodThreshold, CullingThreshold, OcclusionValue;
			public int PrintCount;
			public string LastJob;
			public readonly HashSet<long> BoundsShown = new HashSet<long>();
		}

		private static readonly Dictionary<int, View> Views = new Dictionary<int, View>();
		private static int _nextView = 1;

		/// <summary>The views are forgotten (their handles stay valid memory until HC_KDelete_View).</summary>
		internal static void ForgetViews() { Views.Clear(); }

		/// <summary>The pixel size of the view whose window holds the segment; 640 x 480 under no view.</summary>
		internal static void PixelSize(Seg s, out int width, out int height)
		{
			width = 640;
			height = 480;
			foreach (View v in Views.Values)
			{
				Seg w = Db.Find(v.Window) as Seg;
				if (w != null && Db.IsInside(s, w)) { width = v.Width; height = v.Height; return; }
			}
		}

		private static unsafe View Get(HBaseView* view)
		{
			if (view == null) throw new ArgumentNullException("view");
			View v;
			if (!Views.TryGetValue(view->id, out v)) throw new InvalidOperationException("unknown view " + view->id);
			return v;
		}

		#region Views

		/// <summary>Makes a view and its segments (see the layout above); a null driver is "opengl".</summary>
		public static unsafe HBaseView* HC_KCreate_View(nint windowHandle, CharPointer driver)
		{
			// The windowHandle argument is never read here, so the view is not bound to any native
			// window and keeps its fixed size, unlike the engine, which attaches the view to the
			// window it is given.
			string d = Db.Lower(Db.Str(driver));
			if (string.IsNullOrEmpty(d)) d = "opengl";
			Seg drv = Db.Resolve("/driver/" + d, true);
			int n = 0;
			while (drv.SubSegments.Any(s => s.Name == "window" + n)) n++;
			Seg win = Db.NewSeg(drv, "window" + n);
			Seg viewSeg = Db.NewSeg(win, "view");
			viewSeg.Camera = new Camera();
			int id = _nextView++;
			View v = new View
			{
				Id = id, Driver = d, DriverText = Marshal.StringToHGlobalAnsi(d), Window = win.Key, ViewSeg = viewSeg.Key,
				Model = Db.NewSeg(viewSeg, "model" + id).Key, Construction = Db.NewSeg(viewSeg, "construction").Key
			};
			Seg scene = Db.NewSeg(viewSeg, "scene");
			v.Scene = scene.Key;
			Seg lib = Db.Resolve("?Include Library/Geometry Library", true);
			Geom inc = new Geom { Type = "include", Target = lib.Key, Key = Db.NewKey(), Owner = scene };
			Db.Items[inc.Key] = inc;
			scene.Children.Add(inc);
			v.GeometryInclude = inc.Key;
			v.Overwrite = Db.NewSeg(win, "overwrite").Key;
			v.Axis = Db.NewSeg(win, "axis").Key;
			v.WindowSpace = Db.NewSeg(win, "screen space").Key;
			Views[v.Id] = v;
			HBaseView* p = (HBaseView*)Marshal.AllocHGlobal(sizeof(HBaseView));
			p->id = v.Id;
			return p;
		}

		/// <summary>Deletes the view's segments and frees the handle.</summary>
		public static unsafe void HC_KDelete_View(HBaseView* view)
		{
			if (view == null) return;
			View v;
			if (Views.TryGetValue(view->id, out v))
			{
				Item w = Db.Find(v.Window);
				if (w != null) Db.Delete(w);
				Marshal.FreeHGlobal(v.DriverText);
				Views.Remove(v.Id);
			}
			Marshal.FreeHGlobal((IntPtr)view);
		}

		/// <summary>Points the view's camera at the bounding sphere of the segment (in world space) and widens the field to hold it.</summary>
		public static unsafe void HC_KFit_Segment_MVO(HBaseView* view, long key)
		{
			View v = Get(view);
			Seg s = Db.GetSeg(key);
			BBox b = Bounds(s, NetMatrix(s));
			if (b.Empty) return;
			float[] c = VM.Scale(VM.Add(b.Min, b.Max), 0.5);
			float r = VM.Length(VM.Sub(b.Max, c));
			if (r <= 0) r = 1;
			Seg vs = Db.GetSeg(v.ViewSeg);
			Camera cam = vs.Camera ?? (vs.Camera = NetCamera(vs).Clone());
			float[] right, up, fwd;
			CameraFrame(cam, out right, out up, out fwd);
			cam.Tgt = c;
			cam.Pos = VM.Sub(c, VM.Scale(fwd, 2.5 * r));
			cam.Up = up;
			float aspect = cam.W / cam.H;
			if (aspect >= 1) { cam.H = 2 * r; cam.W = 2 * r * aspect; }
			else { cam.W = 2 * r; cam.H = 2 * r / aspect; }
		}

		public static unsafe void HC_KNet_View_Operator_Control(HBaseView* view, bool show, long key, int a, int b)
		{
			View v = Get(view);
			if (show) v.BoundsShown.Add(key); else v.BoundsShown.Remove(key);
		}

		/// <summary>Whether bounds are shown for the segment.</summary>
		public static unsafe bool HC_KShow_Net_View_Operator_Control(HBaseView* view, long key) { return Get(view).BoundsShown.Contains(key); }

		public static unsafe void HC_KSelect_Shell(HBaseView* view) { Get(view).ShellSelection = true; }
		public static unsafe void HC_KUnselect_Shell(HBaseView* view) { Get(view).ShellSelection = false; }
		public static unsafe bool HC_KShow_Shell_Selection(HBaseView* view) { return Get(view).ShellSelection; }
		public static unsafe void HC_KSet_View_Animation_Mode(HBaseView* view, bool enable) { Get(view).Animation = enable; }
		public static unsafe bool HC_KShow_View_Animation_Mode(HBaseView* view) { return Get(view).Animation; }
		public static unsafe void HC_KSet_View_LOD_Mode(HBaseView* view, bool enable) { Get(view).LodMode = enable; }
		public static unsafe bool HC_KShow_View_LOD_Mode(HBaseView* view) { return Get(view).LodMode; }
		public static unsafe void HC_KSet_View_LOD_Threshold(HBaseView* view, int threshold) { Get(view).LodThreshold = threshold; }
		public static unsafe int HC_KShow_View_LOD_Threshold(HBaseView* view) { return Get(view).LodThreshold; }

		/// <summary>Sets the projection of the view's camera.</summary>
		public static unsafe void HC_KSet_View_Projection(HBaseView* view, ProjMode mode)
		{
			Seg vs = Db.GetSeg(Get(view).ViewSeg);
			Camera cam = vs.Camera ?? (vs.Camera = NetCamera(vs).Clone());
			cam.Proj = mode == ProjMode.HPM_ORTHOGRAPHIC ? "orthographic" : mode == ProjMode.HPM_STRETCHED ? "stretched" : "perspective";
		}

		/// <summary>The projection of the view's camera.</summary>
		public static unsafe ProjMode HC_KShow_View_Projection(HBaseView* view)
		{
			string p = NetCamera(Db.GetSeg(Get(view).ViewSeg)).Proj;
			return p.StartsWith("orthographic") ? ProjMode.HPM_ORTHOGRAPHIC : p.StartsWith("stretched") ? ProjMode.HPM_STRETCHED : ProjMode.HPM_PERSPECTIVE;
		}

		/// <summary>Turns the view's camera to look from the given side at its target (the eye distance is kept).</summary>
		public static unsafe void HC_KSet_View_Mode(HBaseView* view, HViewOrientation mode)
		{
			View v = Get(view);
			v.Mode = mode;
			float[] dir, up = { 0, 1, 0 };
			switch (mode)
			{
				case HViewOrientation.HVO_FRONT: dir = new float[] { 0, 0, -1 }; break;
				case HViewOrientation.HVO_BACK: dir = new float[] { 0, 0, 1 }; break;
				case HViewOrientation.HVO_LEFT: dir = new float[] { -1, 0, 0 }; break;
				case HViewOrientation.HVO_RIGHT: dir = new float[] { 1, 0, 0 }; break;
				case HViewOrientation.HVO_TOP: dir = new float[] { 0, 1, 0 }; up = new float[] { 0, 0, 1 }; break;
				case HViewOrientation.HVO_BOTTOM: dir = new float[] { 0, -1, 0 }; up = new float[] { 0, 0, -1 }; break;
				case HViewOrientation.HVO_ISO_SW: dir = new float[] { -1, 1, -1 }; break;
				case HViewOrientation.HVO_ISO_SE: dir = new float[] { 1, 1, -1 }; break;
				case HViewOrientation.HVO_HEM_TOP: dir = new float[] { 0, 1, -1 }; break;
				case HViewOrientation.HVO_HEM_BOTTOM: dir = new float[] { 0, -1, -1 }; break;
				default: return;
			}
			Seg vs = Db.GetSeg(v.ViewSeg);
			Camera cam = vs.Camera ?? (vs.Camera = NetCamera(vs).Clone());
			float dist = Math.Max(VM.Length(VM.Sub(cam.Pos, cam.Tgt)), 1e-3f);
			cam.Pos = VM.Add(cam.Tgt, VM.Scale(VM.Norm(dir), dist));
			cam.Up = up;
		}

		public static unsafe HViewOrientation HC_KShow_View_Mode(HBaseView* view) { return Get(view).Mode; }
		public static unsafe void HC_KSet_View_Rendering_Options(HBaseView* view, HRenderMode mode) { Get(view).Render = mode; }
		public static unsafe HRenderMode HC_KShow_View_Rendering_Options(HBaseView* view) { return Get(view).Render; }
		public static unsafe void HC_KSet_Axis_Control(HBaseView* view, AxisMode mode) { Get(view).AxisMode = mode; }
		public static unsafe AxisMode HC_KShow_Axis_Control(HBaseView* view) { return Get(view).AxisMode; }
		public static unsafe void HC_KSet_View_Smooth_Transition(HBaseView* view, bool on) { Get(view).Smooth = on; }
		public static unsafe bool HC_KShow_View_Smooth_Transition(HBaseView* view) { return Get(view).Smooth; }

		public static unsafe void HC_KSet_View_Simple_Occlusion_Culling(HBaseView* view, bool enable, bool b, int value)
		{
			View v = Get(view);
			v.Occlusion = enable;
			v.OcclusionValue = value;
		}

		public static unsafe bool HC_KShow_View_Simple_Occlusion_Culling(HBaseView* view) { return Get(view).Occlusion; }

		public static unsafe void HC_QSet_View_Culling_Method(HBaseView* view, bool enable, int a, int threshold, int b)
		{
			View v = Get(view);
			v.Culling = enable;
			v.CullingThreshold = threshold;
		}

		public static unsafe bool HC_KShow_View_Culling_Method(HBaseView* view) { return Get(view).Culling; }
		public static unsafe void HC_SSet_View_Culling_Threshold(HBaseView* view, int threshold) { Get(view).CullingThreshold = threshold; }
		public static unsafe int HC_KShow_View_Culling_Threshold(HBaseView* view) { return Get(view).CullingThreshold; }

		/// <summary>The driver name, a native string owned by the view.</summary>
		public static unsafe sbyte* HC_KShow_Driver(HBaseView* view) { return (sbyte*)Get(view).DriverText; }

		public static unsafe long HC_KShow_Segment(HBaseView* view) { return Get(view).ViewSeg; }
		public static unsafe long HC_KShow_Overwrite_Segment(HBaseView* view) { return Get(view).Overwrite; }
		public static unsafe long HC_KShow_View_Axis(HBaseView* view) { return Get(view).Axis; }
		public static unsafe long HC_KShow_View_Construction(HBaseView* view) { return Get(view).Construction; }
		public static unsafe long HC_KShow_View_Geometry(HBaseView* view) { return Get(view).GeometryInclude; }
		public static unsafe long HC_KShow_View_Window_Segment(HBaseView* view) { return Get(view).Window; }
		public static unsafe long HC_KShow_View_Window_Space(HBaseView* view) { return Get(view).WindowSpace; }
		public static unsafe long HC_KShow_Views_Model(HBaseView* view) { return Get(view).Model; }
		public static unsafe int HC_KShow_Print_Count(HBaseView* view) { return Get(view).PrintCount; }

		#endregion

		#region Read, Write, Print

		/// <summary>Clears the view's model and loads a file written by Write; false for a missing or foreign file.</summary>
		public static unsafe bool Read(HBaseView* view, char* fileName)
		{
			View v = Get(view);
			string file = fileName == null ? null : new string(fileName);
			return SceneFile.Read(Db.GetSeg(v.Model), file);
		}

		/// <summary>Writes the view's model (segments, attributes, geometry) to a plain text file.</summary>
		public static unsafe bool Write(HBaseView* view, char* fileName, int width, int height)
		{
			View v = Get(view);
			string file = fileName == null ? null : new string(fileName);
			if (string.IsNullOrEmpty(file)) return false;
			return SceneFile.Write(Db.GetSeg(v.Model), file);
		}

		/// <summary>Printing is a device: the job is recorded and counted.</summary>
		public static unsafe bool Print(HBaseView* view, HDC__* dc, char* jobName, bool fitToPage)
		{
			// The dc and fitToPage arguments are never read, and this stub returns true on every
			// call. Nothing is rendered to the device context, unlike the engine, which prints the
			// view through it.
			View v = Get(view);
			v.LastJob = jobName == null ? null : new string(jobName);
			v.PrintCount++;
			return true;
		}

		#endregion

		#region Critical sections

		private static readonly Dictionary<nint, object> Locks = new Dictionary<nint, object>();
		private static nint _nextLock = 1;

		/// <summary>
		/// Unlike the Windows function, which fills a CRITICAL_SECTION that the caller supplies and
		/// returns nothing, this stub returns a small integer handle taken from a counter that
		/// starts at 1. Enter and Leave must then be given that handle; any other value throws
		/// ArgumentException.
		/// </summary>
		public static nint InitializeCriticalSection()
		{
			lock (Locks)
			{
				nint h = _nextLock++;
				Locks[h] = new object();
				return h;
			}
		}

		private static object Lock(nint cs)
		{
			lock (Locks)
			{
				object o;
				if (!Locks.TryGetValue(cs, out o)) throw new ArgumentException("unknown critical section");
				return o;
			}
		}

		public static void EnterCriticalSection(nint cs) { Monitor.Enter(Lock(cs)); }

		/// <summary>
		/// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold
		/// the lock. In Windows, leaving a critical section the thread does not own is an error
		/// with undefined results, which can leave other waiting threads blocked.
		/// </summary>
		public static void LeaveCriticalSection(nint cs) { Monitor.Exit(Lock(cs)); }

		#endregion
	}
}

/*
 * Wraps one native 3D view, reached through the m_pView pointer, and exposes its scene segments,
 * camera, projection, rendering, culling and file and print operations as managed members. Most
 * members pass m_pView straight to a native call and wrap any returned key in a Segment. Two
 * static parts are shared by all views: the _views table, which FindView uses to map a window
 * segment to its native view, and the primitives geometry built once by InitPrimitives. The
 * per-model library segments are built from the model segment's name on first access and then
 * cached in fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;
using QUADATO.Harness.MathLib.Geometries;
using GeometryPrimitives = QUADATO.Harness.MathLib.Geometries.Primitives;

namespace QUADATO.Harness.Hoops
{
    public partial class Hoops3d : IDisposable
    {
        #region Fields

        /// <summary>
        /// Maps the key of a window segment to its native view pointer; FindView only reads it, and
        /// because it is static one lookup serves every view.
        /// </summary>
        private static Dictionary<Int64, nint> _views = new Dictionary<long, nint>();
        /// <summary>
        /// Shared unit-sized geometry for all views; it stays null until InitPrimitives runs, and
        /// each call replaces it with a new instance.
        /// </summary>
        public static Primitives primitives;

        /// <summary>
        /// Native view that nearly every property and method of the instance passes to the native
        /// layer; it starts as null.
        /// </summary>
        unsafe private HBaseView* m_pView = null;
        private static int _imageDriver = 0;
        private Int64 _image_key = 0;

        private int _axisPixelSize;
        private int _cubePixelSize;
        private int _lastParentPixelWidth;
        private int _lastParentPixelHeight;
        private bool _cubeEnabled;
        private bool _cubeInitialized;
        /// <summary>
        /// Segments of the navigation cube that ClearCubeHighlight resets; it has no initializer,
        /// so that method throws while this is null.
        /// </summary>
        List<Segment> cubeSegments;
        private Int64 _sideIncludeKey;
        private Int64 _edgeIncludeKey;
        private Int64 _cornerIncludeKey;

        /// <summary>
        /// The library fields below start null and are filled on first access by their properties,
        /// so each path is built at most once for each instance.
        /// </summary>
        private Segment _modelObjLib;
        private Segment _geomLib;
        private Segment _styleLib;
        private Segment _imageLib;
        private Segment _modelZombieLib;
        private Segment _sharedImageLib;
        private Segment _windowSpaceUniform;

        #endregion

        #region Constructors

        /// <summary>
        /// Walks up from key through its parents until a segment whose name starts with "window" is
        /// found, the starting segment included, then looks that segment's key up in _views. For
        /// example, a shell under ".../window0/model/part" resolves to "window0". A window that is
        /// not registered leaves view as IntPtr.Zero, so a null pointer comes back, and running out
        /// of parents also returns null.
        /// </summary>
        static unsafe public HBaseView* FindView(Int64 key)
        {
            Segment winSeg = new Segment(key);

            do
            {
                if (winSeg.Name.StartsWith("window"))
                    break;
                winSeg = winSeg.Parent;
            } while (winSeg != null);

            Debug.Assert(winSeg != null, "Nenašel jsem okno.");
            if (winSeg != null)
            {
                IntPtr view;

                _views.TryGetValue(winSeg.KeyId, out view);

                Debug.Assert(view != IntPtr.Zero, "Nenašel jsem kontrolku.");

                return (HBaseView*) view.ToPointer();
            }

            return null;
        }

        /// <summary>
        /// Returns the segment that owns the entity with the given key.
        /// </summary>
        static unsafe public Segment GetOwnerSegment(Int64 key)
        {
            return new Segment(Native.HC_Show_Owner_By_Key(key, null));
        }

        /// <summary>
        /// Builds the shared primitive shells inside the geometry library and stores them in
        /// primitives; it must run before anything reads primitives. The positions, indices,
        /// textureCoords and sphereNormals buffers are passed by ref and reused by every Create
        /// call, each of which refills them before the matching InsertShell.
        /// </summary>
        static public void InitPrimitives()
        {
            Point3[] positions;
            int[] indices = null;
            positions = null;

            primitives = new Primitives();
            primitives.cones = new List<Segment>();
            primitives.cylinders = new List<Segment>();
            primitives.hemispheres = new List<Segment>();
            primitives.spheres = new List<Segment>();
            primitives.barrels = new List<Segment>();

            // Everything created before the close at the end of this method is made while this
            // library segment is open.
            new Segment("?Include Library/Geometry Library").Open();

            // Unit box with one corner at the origin, spanning 0 to 1 on every axis.
            Segment boxSeg = new Segment("box");
            Point3 max = new Point3(1, 1, 1);
            Point3 min = new Point3(0, 0, 0);
            GeometryPrimitives.CreateBox(min, max, ref positions, ref indices);
            boxSeg.InsertShell(positions, indices);
            primitives.box = boxSeg;

            // Box with side 1 centred on the origin, spanning -0.5 to 0.5.
            Segment boxCSeg = new Segment("boxC");
            Point3 maxC = new Point3(0.5f, 0.5f, 0.5f);
            Point3 minC = new Point3(-0.5f, -0.5f, -0.5f);
            GeometryPrimitives.CreateBox(minC, maxC, ref positions, ref indices);
            boxCSeg.InsertShell(positions, indices);
            primitives.boxC = boxCSeg;

            // A 1 by 1 plane that, with the flat pin, carries texture coordinates.
            Segment planeSeg = new Segment("plane");
            TCoord[] textureCoords = null;
            GeometryPrimitives.CreatePlane(1, 1, ref positions, ref indices, ref textureCoords);
            planeSeg.InsertShell(positions, indices, textureCoords);
            primitives.plane = planeSeg;

            Segment flatpinSeg = new Segment("flatpin");
            GeometryPrimitives.CreateFlatPin(1, 1, 1, ref positions, ref indices, ref textureCoords);
            flatpinSeg.InsertShell(positions, indices, textureCoords);
            primitives.flatpin = flatpinSeg;

            Vector3[] sphereNormals = null;
            // Five quality levels, Q0 to Q4, are made for each round shape; the list index equals
            // i. The strip count grows by 4 each pass (8, 12, 16, 20, 24), while the sphere uses i
            // + 1 (1 to 5) instead.
            int strips = 8;
            for (int i = 0; i < 5; i++)
            {
                Segment cone = new Segment("cone_Q" + i);
                Segment cylinder = new Segment("cylinder_Q" + i);
                Segment hemisphere = new Segment("hemisphere_Q" + i);
                Segment sphere = new Segment("sphere_Q" + i);
                Segment barrel = new Segment("barrel_Q" + i);

                GeometryPrimitives.CreateCone(1f, 1f, strips, ref positions, ref indices);
                cone.InsertShell(positions, indices);


                GeometryPrimitives.CreateCylinder(1f, 1f, strips, ref positions, ref indices);
                cylinder.InsertShell(positions, indices);

                GeometryPrimitives.CreateHemisphere(1f, strips, ref positions, ref indices);
                hemisphere.InsertShell(positions, indices);

                GeometryPrimitives.CreateSphere(1f, (i + 1), ref positions, ref indices, ref sphereNormals);
                sphere.InsertShell(positions, indices, sphereNormals);

                GeometryPrimitives.CreateBarrel(1f, strips, ref positions, ref indices);
                barrel.InsertShell(positions, indices);

                primitives.cones.Add(cone);
                primitives.cylinders.Add(cylinder);
                primitives.hemispheres.Add(hemisphere);
                primitives.spheres.Add(sphere);
                primitives.barrels.Add(barrel);

                strips += 4;
            }

            // Closes the geometry library segment opened above.
            Native.HC_Close_Segment();
        }

        /// <summary>
        /// Returns the key of the same library path that InitPrimitives fills.
        /// </summary>
        public static Int64 GetGeometryLibraryKey()
        {
            return new Segment("?Include Library/Geometry Library").KeyId;
        }

        #endregion

        #region Properties

        private void Destroy()
        {
            DestroyNative();
        }

        /// <summary>
        /// Pixels-per-metre vector computed by GetPPM for this view's own segment.
        /// </summary>
        unsafe public Vector3 PPM
        {
            get
            {
                return GetPPM(new Segment(Native.HC_KShow_Segment(m_pView)));
            }
        }

        unsafe public bool AxisVisible
        {
            get
            {
                // True only in the three-axes mode; any other axis mode reads as hidden.
                return Native.HC_KShow_Axis_Control(m_pView) == AxisMode.HAX_SHOW_THREE_AXES;
            }
        }

        public int AxisPixelSize
        {
            get { return _axisPixelSize; }
        }

        public int CubePixelSize
        {
            get { return _cubePixelSize; }
        }

        public bool CubeVisible
        {
            get { return _cubeEnabled; }
        }

        /// <summary>
        /// Resets every cube segment to the standard look, undoing HighlightSegment.
        /// </summary>
        public void ClearCubeHighlight()
        {
            foreach (Segment cubeSegment in cubeSegments)
            {
                SetStandardSegment(cubeSegment);
            }
        }

        /// <summary>
        /// Unboxes item as a Selection, so any other boxed type throws InvalidCastException; a
        /// match is decided only by "cubesegment" appearing in the selected segment's name.
        /// </summary>
        public bool IsSelectionCubeSegment(ValueType item)
        {
            Selection selection = (Selection)item;
            return selection.segment.Name.Contains("cubesegment");
        }

        /// <summary>
        /// Opens the segment, colours it light orange, makes side segments half see-through
        /// (transmission 0.5) and turns lights off with edges on, then closes it and returns its
        /// name.
        /// </summary>
        private string HighlightSegment(Segment segment)
        {
            segment.Open();

            segment.Color = @"light orange";


            if (segment.Name.Contains("side"))
            {
                segment.Color += ", faces=(transmission = (R = 0.5 G = 0.5 B = 0.5))";
            }
            segment.Visibility = @"lights=off, faces=on, edges=on";

            Native.HC_Close_Segment();

            return segment.Name;
        }

        /// <summary>
        /// Restores white; side segments get transmission 0.75 and keep the visibility they already
        /// had, while all other segments get lights on and edges off.
        /// </summary>
        private void SetStandardSegment(Segment segment)
        {
            segment.Open();

            String standardColor = "R=1.0 G=1.0 B=1.0";
            segment.Color = standardColor;

            // The transmission is appended after the colour is set, so it is kept.
            if (segment.Name.Contains("side"))
            {
                segment.Color += ", faces=(transmission = (R = 0.75 G = 0.75 B = 0.75))";
            }
            else
            {
                segment.Visibility = @"lights=on, faces=on, edges=off";
            }

            Native.HC_Close_Segment();
        }


        unsafe public string Driver
        {
            get { return new string(Native.HC_KShow_Driver(m_pView)); }
        }

        /// <summary>
        /// Owner of the view's geometry key, that is, the segment holding the included geometry
        /// rather than the geometry itself.
        /// </summary>
        unsafe public Segment IncludeScene
        {
            get { return new Segment(Native.HC_Show_Owner_By_Key(Native.HC_KShow_View_Geometry(m_pView), null)); }
        }

        unsafe public Segment Scene
        {
            get { return new Segment(Native.HC_KShow_View_Window_Segment(m_pView)); }
        }

        unsafe public Segment WindowSpace
        {
            get { return new Segment(Native.HC_KShow_View_Window_Space(m_pView)); }
        }

        unsafe public Segment Construction
        {
            get { return new Segment(Native.HC_KShow_View_Construction(m_pView)); }
        }

        unsafe public Segment Model
        {
            get { return new Segment(Native.HC_KShow_Views_Model(m_pView)); }
        }

        unsafe public Segment View
        {
            get { return new Segment(Native.HC_KShow_Segment(m_pView)); }
        }

        unsafe public Segment Overwrite
        {
            get { return new Segment(Native.HC_KShow_Overwrite_Segment(m_pView)); }
        }

        public unsafe HBaseView* InternalViewMVO
        {
            get { return m_pView; }
        }

        unsafe public Segment Axis
        {
            get { return new Segment(Native.HC_KShow_View_Axis(m_pView)); }
        }

        public Segment GlobalObjectLibrary
        {
            get { return new Segment("?Include Library/Object Library"); }
        }

        /// <summary>
        /// On first access, creates a "WindowSpaceUniform" child while the window-space segment is
        /// open and gives it an orthographic camera; later calls return the cached segment.
        /// </summary>
        unsafe public Segment WindowSpaceUniform
        {
            get
            {
                if(_windowSpaceUniform == null)
                {
                    Segment winSegment = new Segment(Native.HC_KShow_View_Window_Space(m_pView));
                    winSegment.Open();
                    Segment windowSpaceUniformSegment = new Segment("WindowSpaceUniform");
                    windowSpaceUniformSegment.Camera.Projection = "orthographic";
                    _windowSpaceUniform = windowSpaceUniformSegment;
                    Native.HC_Close_Segment();
                }
                return _windowSpaceUniform;
            }
        }

        /// <summary>
        /// The path is built from the model segment's name when first read; for example, a model
        /// named "m1" gives "?Include Library/Geometry Library/m1/Object Library". A later rename
        /// of the model is not seen because the segment is cached.
        /// </summary>
        unsafe public Segment ModelObjectLibrary
        {
            get
            {
                if (_modelObjLib == null)
                {
                    Segment mySeg = new Segment(Native.HC_KShow_Views_Model(m_pView));

                    _modelObjLib = new Segment(@"?Include Library/Geometry Library/" + mySeg.Name + "/Object Library");
                }

                return _modelObjLib;
            }
        }

        /// <summary>
        /// Same scheme as ModelObjectLibrary, ending in "/Zombie Library" instead.
        /// </summary>
        unsafe public Segment ModelZombieLibrary
        {
            get
            {
                if (_modelZombieLib == null)
                {
                    Segment mySeg = new Segment(Native.HC_KShow_Views_Model(m_pView));

                    _modelZombieLib = new Segment(@"?Include Library/Geometry Library/" + mySeg.Name + "/Zombie Library");
                }

                return _modelZombieLib;
            }
        }

        /// <summary>
        /// Built as "?Style Library/" plus the model name and cached on first use.
        /// </summary>
        unsafe public Segment StyleLibrary
        {
            get
            {
                if (_styleLib == null)
                {
                    Segment mySeg = new Segment(Native.HC_KShow_Views_Model(m_pView));

                    _styleLib = new Segment("?Style Library/" + mySeg.Name);
                }
                return _styleLib;
            }
        }

        /// <summary>
        /// Built as "?Include Library/Image Library/" plus the model name and cached on first use.
        /// </summary>
        unsafe public Segment ImageLibrary
        {
            get
            {
                if (_imageLib == null)
                {
                    Segment mySeg = new Segment(Native.HC_KShow_Views_Model(m_pView));

                    _imageLib = new Segment("?Include Library/Image Library/" + mySeg.Name);
                }
                return _imageLib;
            }
        }

        /// <summary>
        /// Unlike the per-model libraries, this path does not depend on the view, so every view
        /// points at the same segment.
        /// </summary>
        public Segment SharedImageLibrary
        {
            get
            {
                if (_sharedImageLib == null)
                {
                    _sharedImageLib = new Segment("?Include Library/Image Library/Shared");
                }
                return _sharedImageLib;
            }
        }

        /// <summary>
        /// Native modes that do not map read as None. Setting None does nothing beyond failing the
        /// assertion.
        /// </summary>
        unsafe public ProjectionType Projection
        {
            get 
            {
                switch (Native.HC_KShow_View_Projection(m_pView))
                {
                    case ProjMode.HPM_PERSPECTIVE:
                        return ProjectionType.Perspective;
    
                    case ProjMode.HPM_ORTHOGRAPHIC:
                        return ProjectionType.Orthographic;
    
                    case ProjMode.HPM_STRETCHED:
                        return ProjectionType.Stretched;
    
                    default:
                        return ProjectionType.None;
                }
            }

            set 
            {
                if (value == ProjectionType.Perspective)
                {
                    Native.HC_KSet_View_Projection(m_pView, ProjMode.HPM_PERSPECTIVE);
                }
                else if (value == ProjectionType.Orthographic)
                {
                    Native.HC_KSet_View_Projection(m_pView, ProjMode.HPM_ORTHOGRAPHIC);
                }
                else if (value == ProjectionType.Stretched)
                {
                    Native.HC_KSet_View_Projection(m_pView, ProjMode.HPM_STRETCHED);
                }
                else
                {
                    Debug.Assert(false);
                }
            }
        }

        /// <summary>
        /// The hemisphere top and bottom views fold into Top and Bottom, and both iso corners fold
        /// into Iso, so the exact native orientation cannot be read back from this value.
        /// </summary>
        unsafe public ViewType ViewMode
        {
            get
            {
                switch (Native.HC_KShow_View_Mode(m_pView))
                {
                    case HViewOrientation.HVO_BOTTOM:
                    case HViewOrientation.HVO_HEM_BOTTOM:
                        return ViewType.Bottom;
                    case HViewOrientation.HVO_TOP:
                    case HViewOrientation.HVO_HEM_TOP:
                        return ViewType.Top;
                    case HViewOrientation.HVO_ISO_SW:
                    case HViewOrientation.HVO_ISO_SE:
                        return ViewType.Iso;
                    case HViewOrientation.HVO_FRONT:
                        return ViewType.Front;
                    case HViewOrientation.HVO_BACK:
                        return ViewType.Back;
                    case HViewOrientation.HVO_RIGHT:
                        return ViewType.Right;
                    case HViewOrientation.HVO_LEFT:
                        return ViewType.Left;
                    case HViewOrientation.HVO_NONE:
                        return ViewType.None;
                    default:
                        Debug.Assert(false);
                        return ViewType.None;
                }
            }
        }

        /// <summary>
        /// Only four native modes are mapped. Any other mode queries the native layer again to
        /// report the number, then returns Unknown.
        /// </summary>
        unsafe public RenderType RenderMode 
        {
            get 
            {
                switch (Native.HC_KShow_View_Rendering_Options(m_pView))
                {
                    case HRenderMode.HRM_WIREFRAME:
                        return RenderType.Wireframe;
                    case HRenderMode.HRM_SOLID:
                        return RenderType.Solid;
                    case HRenderMode.HRM_HIDDEN_LINE:
                        return RenderType.Outline;
                    case HRenderMode.HRM_FILLED_HIDDEN_LINE:
                        return RenderType.FakeHiddenLine;
                    default:
						{
							int mode = (int)Native.HC_KShow_View_Rendering_Options(m_pView);
							Debug.Fail("Nepodporovany RenderMode (" + mode.ToString() + ")");
							return RenderType.Unknown;
						}
                }
            }
        }
        

        /// <summary>
        /// Forwards enable and threshold along with the fixed values 10 and 5.
        /// </summary>
        unsafe public void EnableConstantFrameRate([MarshalAs(UnmanagedType.U1)] bool enable, int threshold)
        {
            Native.HC_QSet_View_Culling_Method(m_pView, enable, 10, threshold, 5);
        }
        unsafe public void EnableOcclusionCulling([MarshalAs(UnmanagedType.U1)] bool enable) 
        {
            // Forwards enable with the fixed values true and 50.
            Native.HC_KSet_View_Simple_Occlusion_Culling(m_pView, enable, true, 50);
        }
        unsafe public void SetCullingThreshold(int threshold) 
        {
            Native.HC_SSet_View_Culling_Threshold(m_pView, threshold);
        }
        unsafe public int GetCullingThreshold() 
        {
            return Native.HC_KShow_View_Culling_Threshold(m_pView);
            
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetLodMode() 
        {
            return Native.HC_KShow_View_LOD_Mode(m_pView);
        }
        unsafe public void SetLodMode([MarshalAs(UnmanagedType.U1)] bool enable) 
        {
            Native.HC_KSet_View_LOD_Mode(m_pView,enable);        
        }
        unsafe public int GetLodThreshold() 
        {
            return Native.HC_KShow_View_LOD_Threshold(m_pView);
        }
        unsafe public void SetLodThreshold(int threshold) 
        {
            Native.HC_KSet_View_LOD_Threshold(m_pView, threshold);
        }
        
        #endregion

        /// <summary>
        /// Selects by the path string of startSeg, using the overload that takes a path.
        /// </summary>
        public List<Selection> ComputeSelection(Segment startSeg, Point2 winPos)
        {
            return ComputeSelection(startSeg.Path, winPos);
        }

        #region Methods

        public void StartCamera()
        {
            DoSmoothTransition(true);
        }

        public void StopCamera()
        {
            DoSmoothTransition(false);
        }
        
        /// <summary>
        /// Reads and writes the native animation flag of the view directly.
        /// </summary>
        unsafe public bool AnimateCamera
        {
            get 
            {
                return Native.HC_KShow_View_Animation_Mode(m_pView);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set 
            {
                Native.HC_KSet_View_Animation_Mode(m_pView, value);
            }
        }

        /// <summary>
        /// Each Fit overload forwards to the matching _Fit.
        /// </summary>
        public void Fit(Rect win)
        {
            _Fit(win);
        }

        public void Fit(QUADATO.Harness.MathLib.Geometries.Sphere bs)
        {
            _Fit(bs);
        }

        public void Fit(Segment seg)
        {
            _Fit(seg);
        }

        unsafe public void FitSegmentMVO(Segment seg)
        {
            Native.HC_KFit_Segment_MVO(m_pView, seg.KeyId);
        }

        /// <summary>
        /// Holds the shared critical section around the native redraw of the one display named by
        /// the segment's path. The path string is disposed before the section is left.
        /// </summary>
        unsafe public void Update(Segment segment)
        {
            Native.EnterCriticalSection(SystemManager.CriticalSection);
            using (StringPtr p = new StringPtr(segment.Path))
                Native.HC_Update_One_Display(p.ToCharPointer());
            Native.LeaveCriticalSection(SystemManager.CriticalSection);
        }

        /// <summary>
        /// Passes the file name as a wide-character pointer and returns the native success flag.
        /// </summary>
        unsafe public bool Load(string filename)
        {
            using (StringPtr p = new StringPtr(filename))
                return Native.Read(m_pView, p.ToWCharPointer());
        }

        unsafe public bool Save(string filename, int width, int height)
        {
            using (StringPtr p = new StringPtr(filename))
                return Native.Write(m_pView, p.ToWCharPointer(), width, height);
        }

        /// <summary>
        /// Passes 0 for width and height to the native writer.
        /// </summary>
        unsafe public bool Save(string filename)
        {
            return Save(filename, 0, 0);
        }

        unsafe public bool Print(IntPtr pDC, string jobName, [MarshalAs(UnmanagedType.U1)] bool fitToPage)
        {
            using (StringPtr p = new StringPtr(jobName))
                return Native.Print(m_pView, (HDC__*) pDC.ToPointer(), p.ToWCharPointer(), fitToPage);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool Print(string jobName, [MarshalAs(UnmanagedType.U1)] bool fitToPage)
        {
            // IntPtr.Zero becomes a null device-context pointer in the overload above.
            return Print(IntPtr.Zero, jobName, fitToPage);
        }

        /// <summary>
        /// Embeds the text in single quotes inside the option string; for example, "abc" gives
        /// "code generation comment = 'abc'".
        /// </summary>
        unsafe public void CommentCodeGeneration(string comment)
        {
            using (StringPtr option = new StringPtr(string.Format("code generation comment = '{0}'", comment)))
                Native.HC_Define_System_Options(option.ToCharPointer());
        }

        /// <summary>
        /// Passes show and the segment key to the native operator, with both trailing arguments set
        /// to 0.
        /// </summary>
        unsafe public void ShowBounds(Segment seg, [MarshalAs(UnmanagedType.U1)] bool show)
        {
            Native.HC_KNet_View_Operator_Control(m_pView, show, seg.KeyId,  0, 0);
        }

        /// <summary>
        /// Pair with EndShellSelection, which undoes the native shell selection this starts.
        /// </summary>
        unsafe public void BeginShellSelection()
        {
            Native.HC_KSelect_Shell(m_pView);
        }

        unsafe public void EndShellSelection()
        {
            Native.HC_KUnselect_Shell(m_pView);
        }

        /// <summary>
        /// ORs the modifier bits onto the button state; for example, button state 1 with shift and
        /// ctrl gives 1 | 4 | 2 = 7.
        /// </summary>
        static uint MapFlags(uint buttonState, [MarshalAs(UnmanagedType.U1)] bool shift, [MarshalAs(UnmanagedType.U1)] bool ctrl)
        {
            uint res = buttonState;

            if (shift)
                res |= 4/*HK_SHIFT*/;
            if (ctrl)
                res |= 2/*HK_CONTROL*/;

            return res;
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Calls DestroyNative whatever the value of disposing. The attribute lets corrupted-state
        /// exceptions raised in native code be caught under .NET Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            DestroyNative();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Enums

        public enum OperatorType
        {
            Unknown,
            Manipulate,
            Orbit,
            Pan,
            Zoom,
            ZoomToWindow,
            Walk
        }

        /// <summary>
        /// None is what Projection reports for a native mode it does not map.
        /// </summary>
        public enum ProjectionType
        {
            None,
            Perspective,
            Orthographic,
            Stretched
        }

        /// <summary>
        /// Unknown is what RenderMode reports for a native mode it does not map.
        /// </summary>
        public enum RenderType
        {
            Unknown,
            Solid,
            Outline,
            Wireframe,
            FakeHiddenLine
        }

        /// <summary>
        /// The Iso, Top and Bottom values each cover two native orientations.
        /// </summary>
        public enum ViewType
        {
            None,
            Iso,
            Front,
            Back,
            Left,
            Right,
            Top,
            Bottom
        }

        #endregion
    }
}

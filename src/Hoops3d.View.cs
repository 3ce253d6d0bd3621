using System;
using System.Collections.Generic;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
    public partial class Hoops3d
    {
        #region Constructors

        /// <summary>
        /// Creates the view on the given window with the default driver and registers it under its
        /// window segment, so FindView finds it from any segment below that window.
        /// </summary>
        unsafe public Hoops3d(IntPtr windowHandle)
        {
            SystemManager.__init();

            // A null driver name lets the engine choose its default driver.
            using (StringPtr driver = new StringPtr(null))
                m_pView = Native.HC_KCreate_View(windowHandle, driver.ToCharPointer());

            _views[Native.HC_KShow_View_Window_Segment(m_pView)] = (nint)m_pView;

            // The view has no view-cube parts, so the list stays empty.
            cubeSegments = new List<Segment>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unregisters and deletes the view; a second call does nothing.
        /// </summary>
        unsafe private void DestroyNative()
        {
            if (m_pView == null)
                return;

            // Looked up by pointer, so no engine call is needed to find the window key.
            foreach (KeyValuePair<Int64, nint> entry in _views)
            {
                if (entry.Value == (nint)m_pView)
                {
                    _views.Remove(entry.Key);
                    break;
                }
            }

            Native.HC_KDelete_View(m_pView);
            m_pView = null;
        }

        /// <summary>
        /// Pixels covered by one world unit along x, y and z, measured from the world origin in the
        /// coordinate mapping of the given segment.
        /// </summary>
        private Vector3 GetPPM(Segment seg)
        {
            Point3 origin = seg.WorldToPixel(Point3.Zero);

            return new Vector3(
                PixelDistance(origin, seg.WorldToPixel(new Point3(1, 0, 0))),
                PixelDistance(origin, seg.WorldToPixel(new Point3(0, 1, 0))),
                PixelDistance(origin, seg.WorldToPixel(new Point3(0, 0, 1))));
        }

        private static float PixelDistance(Point3 a, Point3 b)
        {
            float dx = b.x - a.x;
            float dy = b.y - a.y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Picks the geometry under a point given in the local window coordinates (-1..1) of the
        /// segment at path; the nearest comes first.
        /// </summary>
        public List<Selection> ComputeSelection(string path, Point2 winPos)
        {
            var result = new List<Selection>();

            int count;
            using (StringPtr p = new StringPtr(path))
                count = Native.HC_Compute_Selection(p.ToCharPointer(), winPos.x, winPos.y);

            for (int i = 0; i < count; i++)
            {
                long ownerKey;
                Native.HC_Show_Selection_Owner(i, out ownerKey);
                result.Add(new Selection { segment = new Segment(ownerKey) });
            }

            return result;
        }

        unsafe private void DoSmoothTransition(bool start)
        {
            Native.HC_KSet_View_Smooth_Transition(m_pView, start);
        }

        /// <summary>
        /// Zooms the view's camera onto a rectangle in local window coordinates (-1..1): the
        /// rectangle's centre becomes the target and the field shrinks or grows with its larger
        /// side, so the whole rectangle fills the view.
        /// </summary>
        unsafe private void _Fit(Rect win)
        {
            // The whole window is 2 units wide and high.
            float scale = Math.Max(Math.Abs(win.right - win.left), Math.Abs(win.top - win.bottom)) / 2;
            if (!win.IsValid() || !(scale > 0))
                return;

            Segment view = new Segment(Native.HC_KShow_Segment(m_pView));
            Segment._Camera camera = view.Camera;
            Point3 position = camera.Position;
            Point3 target = camera.Target;
            float width = camera.Width * scale;
            float height = camera.Height * scale;

            // The rectangle's centre is taken at the depth of the current target, so the camera
            // moves sideways and keeps its distance.
            Point3 targetInWindow = view.WorldToWindow(target);
            Point3 centre = view.WindowToWorld(new Point3((win.left + win.right) / 2, (win.bottom + win.top) / 2, targetInWindow.z));

            camera.Position = position + (centre - target);
            camera.Target = centre;
            camera.Width = width;
            camera.Height = height;
        }

        /// <summary>
        /// Aims the view's camera at the sphere's centre along the current view direction, with the
        /// field's smaller side equal to the diameter. The eye keeps the current angle of view,
        /// but never comes closer than the diameter, so the sphere stays in front of it. An invalid
        /// sphere changes nothing.
        /// </summary>
        unsafe private void _Fit(QUADATO.Harness.MathLib.Geometries.Sphere bs)
        {
            if (!bs.IsValid())
                return;

            Segment view = new Segment(Native.HC_KShow_Segment(m_pView));
            Segment._Camera camera = view.Camera;
            Vector3 toTarget = new Vector3(camera.Position, camera.Target);
            float distance = toTarget.Length();
            Vector3 direction = distance > 0 ? toTarget.ToNormalized() : new Vector3(0, 0, 1);
            float width = camera.Width;
            float height = camera.Height;

            float diameter = 2 * bs.Radius;
            float fieldSide = Math.Min(width, height);
            if (diameter > 0 && fieldSide > 0)
            {
                float scale = diameter / fieldSide;
                width *= scale;
                height *= scale;
                distance = Math.Max(distance * scale, diameter);
            }
            if (!(distance > 0))
                distance = 1;

            Point3 center = bs.Center;
            camera.Target = center;
            camera.Position = new Point3(center.x - direction.x * distance, center.y - direction.y * distance, center.z - direction.z * distance);
            camera.Width = width;
            camera.Height = height;
        }

        /// <summary>
        /// Fits the view onto the segment's bounding sphere. The sphere is in the coordinates of the
        /// segment's parent, so it is first carried into those of the camera's segment, through the
        /// pixels both share.
        /// </summary>
        unsafe private void _Fit(Segment seg)
        {
            QUADATO.Harness.MathLib.Geometries.Sphere bs = seg.BoundingSphere;
            Segment parent = seg.Parent;
            if (!bs.IsValid() || parent == null)
            {
                _Fit(bs);
                return;
            }

            Segment view = new Segment(Native.HC_KShow_Segment(m_pView));
            Point3 center = view.PixelToWorld(parent.WorldToPixel(bs.Center));

            // A scaling matrix may stretch the sphere unevenly; the largest stretch keeps it all in.
            float radius = 0;
            Point3[] offsets = { new Point3(bs.Radius, 0, 0), new Point3(0, bs.Radius, 0), new Point3(0, 0, bs.Radius) };
            foreach (Point3 offset in offsets)
            {
                Point3 onSphere = view.PixelToWorld(parent.WorldToPixel(bs.Center + offset));
                radius = Math.Max(radius, new Vector3(center, onSphere).Length());
            }

            _Fit(new QUADATO.Harness.MathLib.Geometries.Sphere(center, radius));
        }

        #endregion
    }
}

/*
 * Base for circles, circular arcs, chords, wedges, ellipses and elliptical arcs, each of which is
 * described by three points. GetPointArray and SetPointArray choose the matching show or edit call
 * by testing the kind in a fixed order and fall through to the elliptical-arc calls. PointGeometry
 * routes PointArray, the vertex buffer and markup serialization through these overrides, and
 * Normal is computed from the same three points.
 */
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;

namespace QUADATO.Harness.Hoops
{
	public class FlatGeometry : PointGeometry
	{
		#region constructors

		public FlatGeometry(long key) : base(key)
		{
			Debug.Assert(IsFlatGeometry());
			if (!IsFlatGeometry())
				_key = -1;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Write-only; it moves the center by key through HC_Set_Circular_Center_By_Key and offers
		/// no getter.
		/// </summary>
		public Point3 Center { set { HPInvoke.HC_Set_Circular_Center_By_Key(_key, value.x, value.y, value.z); } }

		public Vector3 Normal
		{
			get
			{
				// The normal is the normalized cross product of two vectors built from point 0
				// with point 1 and with point 2, so the result depends on the order of the
				// defining points.
				var pts = GetPointArray();
				var yaxis = new Vector3(pts[0], pts[2]);
				Vector3 normal = new Vector3(pts[0], pts[1]).CrossProduct(yaxis);
				return normal.ToNormalized();
			}
		}

		#endregion properties

		#region protected methods

		/// <summary>
		/// The three defining points: three points on the circle for a circle, circular arc, chord
		/// or wedge; center, major and minor axis ends for an ellipse or elliptical arc.
		/// </summary>
		protected override Point3[] GetPointArray()
		{
			float[] points;
			// Any key that is not one of the first five kinds is treated as an elliptical arc.
			if (IsCircle())
				HPInvoke.HC_Show_Circle(_key, out points);
			else if (IsCircularArc())
				HPInvoke.HC_Show_Circular_Arc(_key, out points);
			else if (IsCircularChord())
				HPInvoke.HC_Show_Circular_Chord(_key, out points);
			else if (IsCircularWedge())
				HPInvoke.HC_Show_Circular_Wedge(_key, out points);
			else if (IsEllipse())
				HPInvoke.HC_Show_Ellipse(_key, out points);
			else
			{
				float start, end;
				// The arc's start and end values are discarded here, and only the points are
				// returned.
				HPInvoke.HC_Show_Elliptical_Arc(_key, out points, out start, out end);
			}
			return ToPoints(points);
		}

		/// <summary>
		/// Replaces the three defining points; an elliptical arc keeps its start and end.
		/// </summary>
		protected override void SetPointArray(Point3[] points)
		{
			// Only the first three points are used, and any extra points are ignored.
			Debug.Assert(points.Length >= _pointCount);
			var data = ToArray(new[] { points[0], points[1], points[2] });
			if (IsCircle())
				HPInvoke.HC_Edit_Circle(_key, data);
			else if (IsCircularArc())
				HPInvoke.HC_Edit_Circular_Arc(_key, data);
			else if (IsCircularChord())
				HPInvoke.HC_Edit_Circular_Chord(_key, data);
			else if (IsCircularWedge())
				HPInvoke.HC_Edit_Circular_Wedge(_key, data);
			else if (IsEllipse())
				HPInvoke.HC_Edit_Ellipse(_key, data);
			else
			{
				float[] old;
				float start, end;
				// The current start and end are read first so that the edit can pass them back
				// unchanged; only the points change.
				HPInvoke.HC_Show_Elliptical_Arc(_key, out old, out start, out end);
				HPInvoke.HC_Edit_Elliptical_Arc(_key, data, start, end);
			}
		}

		protected override int GetPointCount()
		{
			return _pointCount;
		}

		#endregion protected methods

		#region private variables

		/// <summary>
		/// The count is static and not readonly, so a change to it affects every flat geometry,
		/// including GetPointCount and the SetPointArray assert.
		/// </summary>
		protected static int _pointCount = 3;

		#endregion private variables
	}
}

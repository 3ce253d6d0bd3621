/*
 * Holds the shared primitive segments: single boxes, a plane and a flat pin, plus lists of round
 * shapes with one entry for each quality level.
 */
using System.Collections.Generic;
using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using QUADATO.Harness.MathLib.DataHolders;
using QUADATO.Harness.MathLib.Geometries;

namespace QUADATO.Harness.Hoops
{
	public class Primitives
	{
		public Segment box;
		public Segment boxC;
		public Segment plane;
		public Segment flatpin;
		public List<Segment> cones;
		public List<Segment> cylinders;
		public List<Segment> hemispheres;
		public List<Segment> spheres;
		public List<Segment> barrels;
	}
}

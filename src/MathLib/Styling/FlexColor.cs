/*
 * An immutable RGB colour: the constructor sets the three components once, equality compares them
 * one by one, and the engine's option form is written with the invariant culture.
 */
using System;
using System.Globalization;


namespace QUADATO.Harness.MathLib.Styling
{
    /// <summary>
    /// An RGB colour with components from 0 to 1.
    /// </summary>
    public class FlexColor : IEquatable<FlexColor>
    {
        public FlexColor(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }

        public float R { get; }

        public float G { get; }

        public float B { get; }

        /// <summary>
        /// The colour in the engine's form, e.g. "R=1 G=0.5 B=0".
        /// </summary>
        public string ToOptionString()
        {
            // InvariantCulture keeps 0.5 as "0.5" rather than "0,5" under a culture that uses a
            // decimal comma.
            return string.Format(CultureInfo.InvariantCulture, "R={0} G={1} B={2}", R, G, B);
        }

        public bool Equals(FlexColor other)
        {
            // Single.Equals counts NaN as equal to NaN, unlike ==, which keeps Equals consistent
            // with GetHashCode.
            return other is not null && R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FlexColor);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(R, G, B);
        }

        public override string ToString()
        {
            return ToOptionString();
        }
    }
}

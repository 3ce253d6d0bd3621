using System.Globalization;


namespace QUADATO.Harness.MathLib
{
    /// <summary>
    /// An axis-aligned rectangle given by its left, right, bottom and top edges.
    /// </summary>
    public struct Rect
    {
        public float left;
        public float right;
        public float bottom;
        public float top;

        public Rect(float left, float right, float bottom, float top)
        {
            this.left = left;
            this.right = right;
            this.bottom = bottom;
            this.top = top;
        }

        /// <summary>
        /// True when no edge is NaN or infinite, left &lt; right and bottom &lt; top.
        /// </summary>
        public bool IsValid()
        {
            return float.IsFinite(left) && float.IsFinite(right) && float.IsFinite(bottom) && float.IsFinite(top)
                && left < right && bottom < top;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "left={0}, right={1}, bottom={2}, top={3}",
                left, right, bottom, top);
        }
    }
}

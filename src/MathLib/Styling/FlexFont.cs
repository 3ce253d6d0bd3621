using System.Globalization;


namespace QUADATO.Harness.MathLib.Styling
{
    /// <summary>
    /// A font given by its name and size in points.
    /// </summary>
    public class FlexFont
    {
        public FlexFont(string name, float size)
        {
            Name = name;
            Size = size;
        }

        /// <summary>
        /// Arial, 10 pt.
        /// </summary>
        public static FlexFont Default { get; } = new FlexFont("arial", 10);

        public string Name { get; }

        public float Size { get; }

        /// <summary>
        /// The font in the engine's form, e.g. "name=arial, size=10 pt".
        /// </summary>
        public string ToOptionString()
        {
            return string.Format(CultureInfo.InvariantCulture, "name={0}, size={1} pt", Name, Size);
        }

        public override string ToString()
        {
            return ToOptionString();
        }
    }
}

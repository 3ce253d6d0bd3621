namespace QUADATO.Harness.Hoops
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using global::QUADATO.Harness.Interop;

    using QUADATO.Harness.MathLib.Styling;

    /// <summary>
    /// The option helpers behind the attribute properties, the colour getters and user data.
    /// </summary>
    public partial class Segment
    {
        #region Option tables

        private delegate void SetOptionCall(CharPointer segment, CharPointer value);

        private delegate void UnSetOptionCall(CharPointer segment);

        private delegate void ShowOptionCall(CharPointer segment, out string value);

        private delegate void ShowOneOptionCall(CharPointer segment, CharPointer option, out string value);

        private delegate void UnSetOneOptionCall(CharPointer segment, CharPointer option);

        /// <summary>
        /// The engine calls for one whole attribute.
        /// </summary>
        private sealed class OptionCalls
        {
            public SetOptionCall Set;
            public UnSetOptionCall UnSet;
            public ShowOptionCall Show;
            public ShowOptionCall ShowNet;
        }

        /// <summary>
        /// The engine calls for one item of an attribute.
        /// </summary>
        private sealed class OneOptionCalls
        {
            public SetOptionCall Set;
            public ShowOneOptionCall ShowOne;
            public ShowOneOptionCall ShowOneNet;
            public UnSetOneOptionCall UnSetOne;
        }

        /// <summary>
        /// Fills the option tables: each attribute name maps to the engine calls for it.
        /// </summary>
        static Segment()
        {
            _stringOptHash = new Hashtable();
            _floatOptHash = new Hashtable();
            _stringOneOptHash = new Hashtable();

            AddOption("color", HC_QSet_Color, HC_QUnSet_Color, HC_QShow_Color, HC_QShow_Net_Color);
            AddOption("visibility", HC_QSet_Visibility, HC_QUnSet_Visibility, HC_QShow_Visibility, HC_QShow_Net_Visibility);
            AddOption("rendering options", HC_QSet_Rendering_Options, HC_QUnSet_Rendering_Options, HC_QShow_Rendering_Options, HC_QShow_Net_Rendering_Options);
            AddOption("line pattern", HC_QSet_Line_Pattern, HC_QUnSet_Line_Pattern, HC_QShow_Line_Pattern, HC_QShow_Net_Line_Pattern);
            AddOption("line weight", HC_QSet_Line_Weight, HC_QUnSet_Line_Weight, HC_QShow_Line_Weight, HC_QShow_Net_Line_Weight);
            AddOption("edge pattern", HC_QSet_Edge_Pattern, HC_QUnSet_Edge_Pattern, HC_QShow_Edge_Pattern, HC_QShow_Net_Edge_Pattern);
            AddOption("edge weight", HC_QSet_Edge_Weight, HC_QUnSet_Edge_Weight, HC_QShow_Edge_Weight, HC_QShow_Net_Edge_Weight);
            AddOption("face pattern", HC_QSet_Face_Pattern, HC_QUnSet_Face_Pattern, HC_QShow_Face_Pattern, HC_QShow_Net_Face_Pattern);
            AddOption("selectability", HC_QSet_Selectability, HC_QUnSet_Selectability, HC_QShow_Selectability, HC_QShow_Net_Selectability);
            AddOption("handedness", HC_QSet_Handedness, HC_QUnSet_Handedness, HC_QShow_Handedness, HC_QShow_Net_Handedness);
            AddOption("heuristics", HC_QSet_Heuristics, HC_QUnSet_Heuristics, HC_QShow_Heuristics, HC_QShow_Net_Heuristics);
            AddOption("text alignment", HC_QSet_Text_Alignment, HC_QUnSet_Text_Alignment, HC_QShow_Text_Alignment, HC_QShow_Net_Text_Alignment);
            AddOption("text font", HC_QSet_Text_Font, HC_QUnSet_Text_Font, HC_QShow_Text_Font, HC_QShow_Net_Text_Font);
            AddOption("text spacing", HC_QSet_Text_Spacing, HC_QUnSet_Text_Spacing, HC_QShow_Text_Spacing, HC_QShow_Net_Text_Spacing);
            AddOption("marker size", HC_QSet_Marker_Size, HC_QUnSet_Marker_Size, HC_QShow_Marker_Size, HC_QShow_Net_Marker_Size);
            AddOption("marker symbol", HC_QSet_Marker_Symbol, HC_QUnSet_Marker_Symbol, HC_QShow_Marker_Symbol, HC_QShow_Net_Marker_Symbol);
            AddOption("driver options", HC_QSet_Driver_Options, HC_QUnSet_Driver_Options, HC_QShow_Driver_Options, HC_QShow_Net_Driver_Options);
            AddOption("user options", HC_QSet_User_Options, HC_QUnSet_User_Options, HC_QShow_User_Options, HC_QShow_Net_User_Options);
            AddOption("window pattern", HC_QSet_Window_Pattern, HC_QUnSet_Window_Pattern, HC_QShow_Window_Pattern, HC_QShow_Net_Window_Pattern);
            AddOption("unicode options", HC_QSet_Unicode_Options, HC_QUnSet_Unicode_Options, HC_QShow_Unicode_Options, HC_QShow_Net_Unicode_Options);

            // The numeric attributes are stored as text and go through the same calls.
            foreach (string name in new[] { "line weight", "edge weight", "text spacing", "marker size" })
                _floatOptHash[name] = _stringOptHash[name];

            AddOneOption("color", HC_QShow_One_Color, HC_QShow_One_Net_Color, HC_QUnSet_One_Color);
            AddOneOption("visibility", HC_QShow_One_Visibility, HC_QShow_One_Net_Visibility, HC_QUnSet_One_Visibility);
            AddOneOption("rendering options", HC_QShow_One_Rendering_Options, HC_QShow_One_Net_Rendering_Options, HC_QUnSet_One_Rendering_Options);
            AddOneOption("heuristics", HC_QShow_One_Heuristics, HC_QShow_One_Net_Heuristics, HC_QUnSet_One_Heuristics);
            AddOneOption("driver options", HC_QShow_One_Driver_Options, HC_QShow_One_Net_Driver_Options, HC_QUnSet_One_Driver_Options);
            AddOneOption("user options", HC_QShow_One_User_Options, HC_QShow_One_Net_User_Options, HC_QUnSet_One_User_Options);
            AddOneOption("unicode options", HC_QShow_One_Unicode_Options, HC_QShow_One_Net_Unicode_Options, HC_QUnSet_One_Unicode_Options);
        }

        private static void AddOption(string name, SetOptionCall set, UnSetOptionCall unset, ShowOptionCall show, ShowOptionCall showNet)
        {
            _stringOptHash[name] = new OptionCalls { Set = set, UnSet = unset, Show = show, ShowNet = showNet };
        }

        private static void AddOneOption(string name, ShowOneOptionCall showOne, ShowOneOptionCall showOneNet, UnSetOneOptionCall unsetOne)
        {
            // One item is set by setting the attribute to "item=value": the engine merges it.
            var whole = (OptionCalls)_stringOptHash[name];
            _stringOneOptHash[name] = new OneOptionCalls { Set = whole.Set, ShowOne = showOne, ShowOneNet = showOneNet, UnSetOne = unsetOne };
        }

        /// <summary>
        /// Looks an option up in one of the tables; an unknown option is a programming error.
        /// </summary>
        private static T LookUp<T>(Hashtable table, string option) where T : class
        {
            var calls = option == null ? null : table[option] as T;
            Debug.Assert(calls != null, "unknown option " + option);
            if (calls == null)
                throw new ArgumentException("Unknown option: " + option, "option");
            return calls;
        }

        #endregion

        #region Option helpers

        /// <summary>
        /// Gets the value of the option set on this segment; null when it is not set.
        /// </summary>
        private string GetStringOption(string option)
        {
            var calls = LookUp<OptionCalls>(_stringOptHash, option);
            string value;
            using (StringPtr path = Path)
                calls.Show(path, out value);
            return value;
        }

        /// <summary>
        /// Sets the option on this segment; a null or empty value unsets it.
        /// </summary>
        private void SetStringOption(string option, string value)
        {
            var calls = LookUp<OptionCalls>(_stringOptHash, option);
            using (StringPtr path = Path)
            {
                if (String.IsNullOrEmpty(value))
                {
                    calls.UnSet(path);
                }
                else
                {
                    using (StringPtr v = value)
                        calls.Set(path, v);
                }
            }
        }

        /// <summary>
        /// Gets the value of the option in effect here (set here or inherited); null when none.
        /// </summary>
        private string GetNetStringOption(string option)
        {
            var calls = LookUp<OptionCalls>(_stringOptHash, option);
            string value;
            using (StringPtr path = Path)
                calls.ShowNet(path, out value);
            return value;
        }

        /// <summary>
        /// Gets the value of one item of the option set on this segment; null when it is not set.
        /// </summary>
        private string GetStringOneOption(string option, string prop)
        {
            var calls = LookUp<OneOptionCalls>(_stringOneOptHash, option);
            string value;
            using (StringPtr path = Path)
            using (StringPtr p = prop)
                calls.ShowOne(path, p, out value);
            return value;
        }

        /// <summary>
        /// Sets one item of the option on this segment; a null or empty value unsets the item.
        /// </summary>
        private void SetStringOneOption(string option, string prop, string value)
        {
            var calls = LookUp<OneOptionCalls>(_stringOneOptHash, option);
            using (StringPtr path = Path)
            {
                if (String.IsNullOrEmpty(value))
                {
                    using (StringPtr p = prop)
                        calls.UnSetOne(path, p);
                }
                else
                {
                    using (StringPtr v = prop + "=" + value)
                        calls.Set(path, v);
                }
            }
        }

        /// <summary>
        /// Gets the value of one item of the option in effect here; null when none.
        /// </summary>
        private string GetNetStringOneOption(string option, string prop)
        {
            var calls = LookUp<OneOptionCalls>(_stringOneOptHash, option);
            string value;
            using (StringPtr path = Path)
            using (StringPtr p = prop)
                calls.ShowOneNet(path, p, out value);
            return value;
        }

        /// <summary>
        /// Gets the numeric option set on this segment; NaN when it is not set.
        /// </summary>
        private float GetFloatOption(string option)
        {
            LookUp<OptionCalls>(_floatOptHash, option);
            return ParseLeadingFloat(GetStringOption(option));
        }

        /// <summary>
        /// Sets the numeric option on this segment; NaN unsets it.
        /// </summary>
        private void SetFloatOption(string option, float value)
        {
            LookUp<OptionCalls>(_floatOptHash, option);
            SetStringOption(option, Single.IsNaN(value) ? null : value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets the numeric option in effect here; NaN when none.
        /// </summary>
        private float GetNetFloatOption(string option)
        {
            LookUp<OptionCalls>(_floatOptHash, option);
            return ParseLeadingFloat(GetNetStringOption(option));
        }

        private static readonly Regex LeadingNumber =
            new Regex(@"^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?", RegexOptions.CultureInvariant);

        /// <summary>
        /// Reads the number a value starts with ("2 pixels" gives 2); NaN when there is none.
        /// </summary>
        private static float ParseLeadingFloat(string value)
        {
            if (value == null)
                return Single.NaN;
            var match = LeadingNumber.Match(value);
            return match.Success
                ? Single.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture)
                : Single.NaN;
        }

        #endregion

        #region Colours

        /// <summary>
        /// Gets the colour of one geometry type set on this segment; null when unset or not a
        /// plain colour.
        /// </summary>
        private FlexColor GetOneColor(string type)
        {
            string value;
            using (StringPtr path = Path)
            using (StringPtr t = type)
                HC_QShow_One_Color(path, t, out value);
            return ToFlexColor(value);
        }

        /// <summary>
        /// Gets the colour of one geometry type in effect here; null when none or not a plain
        /// colour.
        /// </summary>
        private FlexColor GetNetOneColor(string type)
        {
            string value;
            using (StringPtr path = Path)
            using (StringPtr t = type)
                HC_QShow_One_Net_Color(path, t, out value);
            return ToFlexColor(value);
        }

        /// <summary>
        /// Gets one channel (diffuse, specular, transmission, gloss) of the face colour set on
        /// this segment. A plain colour is the diffuse channel; "(diffuse=red, specular=white)"
        /// names each channel. Null when the channel is not set or is not a colour.
        /// </summary>
        private FlexColor GetFaceColor(string channel)
        {
            string value;
            using (StringPtr path = Path)
            using (StringPtr t = "faces")
                HC_QShow_One_Color(path, t, out value);
            if (String.IsNullOrWhiteSpace(value))
                return null;

            value = value.Trim();
            if (!IsParenthesised(value))
                return channel == "diffuse" ? ToFlexColor(value) : null;

            foreach (string item in SplitTopLevel(value.Substring(1, value.Length - 2)))
            {
                string name = "diffuse";
                string color = item;
                int eq = item.IndexOf('=');
                if (eq > 0 && Array.IndexOf(FaceChannels, item.Substring(0, eq).Trim().ToLowerInvariant()) >= 0)
                {
                    name = item.Substring(0, eq).Trim().ToLowerInvariant();
                    color = item.Substring(eq + 1).Trim();
                }
                if (name == channel)
                {
                    if (IsParenthesised(color))
                        color = color.Substring(1, color.Length - 2);
                    return ToFlexColor(color);
                }
            }
            return null;
        }

        private static readonly string[] FaceChannels =
            { "diffuse", "specular", "transmission", "gloss", "emission", "mirror", "environment", "bump" };

        /// <summary>
        /// True when the whole value is one parenthesised group.
        /// </summary>
        private static bool IsParenthesised(string value)
        {
            if (value.Length < 2 || value[0] != '(' || value[value.Length - 1] != ')')
                return false;
            int depth = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '(')
                    depth++;
                else if (value[i] == ')' && --depth == 0 && i < value.Length - 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Splits a list at the commas that are not inside parentheses.
        /// </summary>
        private static List<string> SplitTopLevel(string list)
        {
            var items = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i == list.Length || (list[i] == ',' && depth == 0))
                {
                    var item = list.Substring(start, i - start).Trim();
                    if (item.Length > 0)
                        items.Add(item);
                    start = i + 1;
                }
                else if (list[i] == '(')
                    depth++;
                else if (list[i] == ')')
                    depth--;
            }
            return items;
        }

        /// <summary>
        /// Turns a colour name or "R=.. G=.. B=.." into a <see cref="FlexColor"/>; null when the
        /// engine does not know it as a colour.
        /// </summary>
        private static FlexColor ToFlexColor(string color)
        {
            if (String.IsNullOrWhiteSpace(color))
                return null;
            float r, g, b;
            using (StringPtr c = color.Trim())
            {
                if (!HC_Compute_Color(c, out r, out g, out b))
                    return null;
            }
            return new FlexColor(r, g, b);
        }

        #endregion

        /// <summary>
        /// Gets the user data stored on this segment at the index; null when there is none.
        /// </summary>
        /// <param name="index">The index.</param>
        public byte[] get_UserData(Int32 index)
        {
            byte[] data;
            // The show call acts on the currently open segment.
            HC_Open_Segment_By_Key(_key);
            try
            {
                HC_Show_One_User_Data(index, out data);
            }
            finally
            {
                HC_Close_Segment();
            }
            return data;
        }
    }
}

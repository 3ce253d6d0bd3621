namespace QUADATO.Harness.Hoops
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using global::QUADATO.Harness.Interop;
    using System.ComponentModel;
    
    using QUADATO.Harness.MathLib;
    using QUADATO.Harness.MathLib.DataHolders;
    using QUADATO.Harness.MathLib.Extensions;
    using QUADATO.Harness.MathLib.Geometries;
    using QUADATO.Harness.MathLib.Styling;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Represents a HOOPS segment.
    /// </summary>
    public partial class Segment : Key
    {
        /// <summary>
        /// Holds valid string option keys, indexed per option-prop combination.
        /// </summary>
        private static Hashtable _stringOptHash;

        /// <summary>
        /// Holds valid single precision floating point option keys, indexed
        /// per option-prop combination.
        /// </summary>
        private static Hashtable _floatOptHash;

        /// <summary>
        /// Holds valid string one option keys, indexed per option-prop combination.
        /// </summary>
        private static Hashtable _stringOneOptHash;

        /// <summary>
        /// Segments can have a camera.
        /// </summary>
        private _Camera _camera;

        /// <summary>
        /// Segments can have a texture.
        /// </summary>
        private _Texture _texture;

        /// <summary>
        /// Initializes a new instance of the <see cref="Segment"/> class.
        /// </summary>
        /// <param name="path">the path.</param>
        public Segment(string path)
            : base(-1)
        {
            // The managed path is converted to an unmanaged string here and released in the
            // finally block, so the conversion is freed even when segment creation throws.
            StringPtr pathPtr = path;
            try
            {
                // The key returned by the native create call goes through Init, which checks that
                // it really names a segment.
                Init(HC_Create_Segment(pathPtr));
            }
            finally
            {
                pathPtr.Dispose();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Segment"/> class.
        /// </summary>
        /// <param name="key">the key.</param>
        public Segment(long key)
            : base(key)
        {
            Init(key);
        }

        /// <summary>
        /// Initialize the segment with the given key.
        /// </summary>
        /// <param name="key">the key.</param>
        private void Init(long key)
        {
            // The graphics system is initialised before any native call that depends on it.
            SystemManager.__init();
            // A key that is not a segment is stored as -1 rather than kept, so later calls act on
            // an invalid key instead of a node of another kind.
            _key = key;
            Debug.Assert(IsSegment());
            if (!IsSegment())
                _key = -1;
            // The camera and texture helpers are built even when the key was rejected, so Camera
            // and Texture are never null after construction.
            _camera = new _Camera(this);
            _texture = new _Texture(this);
        }

        /// <summary>
        /// Returns the name of the segment.
        /// </summary>
        public string Name
        {
            get
            {
                // The name is the part after the last slash. A path ending in a slash gives an
                // empty last part, and then the whole path is returned instead of an empty name.
                var split = Path.Split(new[] { '/' });
                Debug.Assert(split.Length > 0);
                var name = split[split.Length - 1];
                return string.IsNullOrEmpty(name) ? Path : name;
            }
        }

        /// <summary>
        /// Gets the number of geometries in this segment.
        /// </summary>
        /// <value>The number of geometries owned by this segment.</value>
        public int GeometryCount
        {
            // Each read enumerates the geometries again, so a loop should read this count once.
            get { return Geometries.Count; }
        }

        /// <summary>
        /// Returns a list of <see cref="Image" /> geometries.
        /// </summary>
        public List<Image> Images
        {
            get
            {
                var images = new List<Image>();
                // Only entries that report themselves as images are kept; the result is a new
                // list, so changing it does not change the segment.
                foreach (var g in Geometries)
                {
                    if (g.IsImage())
                        images.Add(g as Image);
                }
                return images;
            }
        }


        /// <summary>
        /// Sets the texture definition.
        /// </summary>
        /// <param name="name">The texture name to use.</param>
        /// <param name="definition">The texture definition.</param>
        public void set_TextureDefinition(string name, string definition)
        {
            // A null or empty definition removes the named local texture instead of defining it.
            // Local textures belong to the open segment, so this segment is opened around the call.
            HC_Open_Segment_By_Key(_key);
            try
            {
                if (!string.IsNullOrEmpty(definition))
                {
                    using (StringPtr dptr = definition)
                    {
                        using (StringPtr nptr = name)
                            HC_Define_Local_Texture(nptr, dptr);
                    }
                }
                else
                {
                    using (StringPtr nptr = name)
                        HC_UnDefine_Local_Texture(nptr);
                }
            }
            finally
            {
                HC_Close_Segment();
            }
        }

        /// <summary>
        /// Opens the segment.
        /// </summary>
        public void Open()
        {
            // Each Open must be paired with Close; the native side keeps one current open segment,
            // and insert calls act on whichever segment is open.
            HC_Open_Segment_By_Key(_key);
        }

        /// <summary>
        /// Closes the segment.
        /// </summary>
        public void Close()
        {
            HC_Close_Segment();
        }

        /// <summary>
        /// Initiates a new level of detail segment.
        /// </summary>
        /// <param name="level">the level.</param>
        protected void OpenLOD(int level)
        {
            // Must run while this segment is open; pair it with CloseLOD.
            HC_Open_LOD(level);
        }

        /// <summary>
        /// Closes the existing level of detail segment.
        /// </summary>
        protected void CloseLOD()
        {
            HC_Close_LOD();
        }

        #region Faces
        /// <summary>
        /// Gets the color of faces diffuse color.
        /// </summary>
        /// <value>The color of the face diffuse.</value>
        public FlexColor FaceDiffuseColor
        {
            get { return GetFaceColor("diffuse"); }
        }

        /// <summary>
        /// Gets the color of faces specular color.
        /// </summary>
        /// <value>The color of the face specular.</value>
        public FlexColor FaceSpecularColor
        {
            get { return GetFaceColor("specular"); }
        }

        /// <summary>
        /// Gets the color of faces transmission color.
        /// </summary>
        /// <value>The color of the face transmission.</value>
        public FlexColor FaceTransmissionColor
        {
            get { return GetFaceColor("transmission"); }
        }

        /// <summary>
        /// Gets the color of faces gloss color.
        /// </summary>
        /// <value>The color of the face gloss.</value>
        public FlexColor FaceGloss
        {
            get { return GetFaceColor("gloss"); }
        }
        #endregion

        /// <summary>
        /// Gets the color of the edge.
        /// </summary>
        /// <value>The color of the edge.</value>
        public FlexColor EdgeColor
        {
            get { return GetOneColor("edge"); }
        }

        /// <summary>
        /// Gets the net color of the edge.
        /// </summary>
        /// <value>The net color of the edge.</value>
        public FlexColor NetEdgeColor
        {
            get { return GetNetOneColor("edge"); }
        }

        /// <summary>
        /// Gets the color of the face.
        /// </summary>
        /// <value>The color of the face.</value>
        public FlexColor FaceColor
        {
            get { return GetOneColor("face"); }
        }

        /// <summary>
        /// Gets the net color of the face.
        /// </summary>
        /// <value>The net color of the face.</value>
        public FlexColor NetFaceColor
        {
            get { return GetNetOneColor("face"); }
        }

        /// <summary>
        /// Gets the color of the geometry.
        /// </summary>
        /// <value>The color of the geometry.</value>
        public FlexColor GeometryColor
        {
            get { return GetOneColor("geometry"); }
        }

        /// <summary>
        /// Gets the net color of the geometry.
        /// </summary>
        /// <value>The net color of the geometry.</value>
        public FlexColor NetGeometryColor
        {
            get { return GetNetOneColor("geometry"); }
        }

        /// <summary>
        /// Gets the color of the line.
        /// </summary>
        /// <value>The color of the line.</value>
        public FlexColor LineColor
        {
            get { return GetOneColor("line"); }
        }

        /// <summary>
        /// Gets the net color of the line.
        /// </summary>
        /// <value>The net color of the line.</value>
        public FlexColor NetLineColor
        {
            get { return GetNetOneColor("line"); }
        }

        /// <summary>
        /// Gets the color of the marker.
        /// </summary>
        /// <value>The color of the marker.</value>
        public FlexColor MarkerColor
        {
            get { return GetOneColor("marker"); }
        }

        /// <summary>
        /// Gets the net color of the marker.
        /// </summary>
        /// <value>The net color of the marker.</value>
        public FlexColor NetMarkerColor
        {
            get { return GetNetOneColor("marker"); }
        }

        /// <summary>
        /// Gets the color of the text.
        /// </summary>
        /// <value>The color of the text.</value>
        public FlexColor TextColor
        {
            get { return GetOneColor("text"); }
        }

        /// <summary>
        /// Gets the net color of the text.
        /// </summary>
        /// <value>The net color of the text.</value>
        public FlexColor NetTextColor
        {
            get { return GetNetOneColor("text"); }
        }

        /// <summary>
        /// Gets the color of the window.
        /// </summary>
        /// <value>The color of the window.</value>
        public FlexColor WindowColor
        {
            get { return GetOneColor("window"); }
        }

        /// <summary>
        /// Gets the net color of the window.
        /// </summary>
        /// <value>The net color of the window.</value>
        public FlexColor NetWindowColor
        {
            get { return GetNetOneColor("window"); }
        }

        /// <summary>
        /// Gets the rendering option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_RenderingOption(String prop)
        {
            return GetStringOneOption("rendering options", prop);
        }

        /// <summary>
        /// Sets the specified rendering option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        public void set_RenderingOption(String prop, String value)
        {
            SetStringOneOption("rendering options", prop, value);
        }

        /// <summary>
        /// Gets the rendering option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_NetRenderingOption(String prop)
        {
            return GetNetStringOneOption("rendering options", prop);
        }

        /// <summary>
        /// Gets the heuristics option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_HeuristicsOption(String prop)
        {
            return GetStringOneOption("heuristics", prop);
        }

        /// <summary>
        /// Sets the specified heuristics option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        public void set_HeuristicsOption(String prop, String value)
        {
            SetStringOneOption("heuristics", prop, value);
        }

        /// <summary>
        /// Gets the net heuristics option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_NetHeuristicsOption(String prop)
        {
            return GetNetStringOneOption("heuristics", prop);
        }

        /// <summary>
        /// Gets the driver option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_DriverOption(String prop)
        {
            return GetStringOneOption("driver options", prop);
        }

        /// <summary>
        /// Sets the specified driver option for the given prop.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        public void set_DriverOption(String prop, String value)
        {
            SetStringOneOption("driver options", prop, value);
        }

        /// <summary>
        /// Gets the net driver option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public String get_NetDriverOption(String prop)
        {
            return GetNetStringOneOption("driver options", prop);
        }

        /// <summary>
        /// Sets the UNICODE option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        public void set_UnicodeOption(String prop, String value)
        {
            SetStringOneOption("unicode options", prop, value);
        }

        /// <summary>
        /// Sets the user data.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="data">The data.</param>
        public void set_UserData(Int32 index, Byte[] data)
        {
            // A null or empty array removes the user data at that index; any other array is
            // stored there.
            if (data == null || data.Length <= 0)
            {
                // The unset call acts on the currently open segment, so this segment is opened
                // around it.
                HC_Open_Segment_By_Key(_key);
                HC_UnSet_One_User_Data(index);
                HC_Close_Segment();
            }
            else
            {
                // The set call also acts on the currently open segment.
                HC_Open_Segment_By_Key(_key);
                HC_Set_User_Data(index, data);
                HC_Close_Segment();
            }
        }

        /// <summary>
        /// Gets the user data.
        /// </summary>
        /// <param name="index">The index.</param>
        public byte[] get_NetUserData(Int32 index)
        {
            // The data comes from this segment or, when it has none at that index, from the
            // nearest owner that has; null when none has.
            byte[] data;
            HC_Open_Segment_By_Key(_key);
            try
            {
                HC_Show_One_Net_User_Data(index, out data);
            }
            finally
            {
                HC_Close_Segment();
            }
            return data;
        }

        /// <summary>
        /// Gets the user option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_UserOption(string prop)
        {
            return GetStringOneOption("user options", prop);
        }

        /// <summary>
        /// Sets the user option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        public void set_UserOption(string prop, string value)
        {
            SetStringOneOption("user options", prop, value);
        }

        /// <summary>
        /// Gets the net user option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_NetUserOption(string prop)
        {
            return GetNetStringOneOption("user options", prop);
        }

        /// <summary>
        /// Gets the visibility option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        public string get_VisibilityOption(String prop)
        {
            return GetStringOneOption("visibility", prop);
        }

        /// <summary>
        /// Sets the visibility option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        public void set_VisibilityOption(String prop, String value)
        {
            SetStringOneOption("visibility", prop, value);
        }

        /// <summary>
        /// Gets the net visibility option.
        /// </summary>
        /// <value>The NetVisibilityOption.</value>
        [IndexerName("NetVisibilityOption")]
        public string this[string prop]
        {
            get { return GetNetStringOneOption("visibility", prop); }
        }

        /// <summary>
        /// Gets or sets the color option for this segment.
        /// </summary>
        /// <value>The color option.</value>
        public string Color
        {
            get { return GetStringOption("color"); }
            set { SetStringOption("color", value); }
        }

        /// <summary>
        /// Gets the effective color option.
        /// </summary>
        /// <value>The color option.</value>
        public string NetColor
        {
            get { return GetNetStringOption("color"); }
        }

        /// <summary>
        /// Gets or sets the visibility option for this segment.
        /// </summary>
        /// <value>The visibility option.</value>
        public string Visibility
        {
            get { return GetStringOption("visibility"); }
            set { SetStringOption("visibility", value); }
        }

        /// <summary>
        /// Gets the effective visibility option.
        /// </summary>
        /// <value>The visibility option.</value>
        public string NetVisibility
        {
            get { return GetNetStringOption("visibility"); }
        }

        /// <summary>
        /// Gets or sets the rendering options for this segment.
        /// </summary>
        /// <value>The rendering options.</value>
        public string RenderingOptions
        {
            get { return GetStringOption("rendering options"); }
            // A null or empty value is ignored, so this setter cannot clear the rendering options.
            set { if (!String.IsNullOrEmpty(value)) SetStringOption("rendering options", value); }
        }

        /// <summary>
        /// Gets the effective rendering options.
        /// </summary>
        /// <value>The rendering options.</value>
        public string NetRenderingOptions
        {
            get { return GetNetStringOption("rendering options"); }
        }

        /// <summary>
        /// Gets or sets the line pattern option for this segment.
        /// </summary>
        /// <value>The line pattern option.</value>
        public string LinePattern
        {
            get { return GetStringOption("line pattern"); }
            set { SetStringOption("line pattern", value); }
        }

        /// <summary>
        /// Gets the effective line pattern option.
        /// </summary>
        /// <value>The line pattern option.</value>
        public string NetLinePattern
        {
            get { return GetNetStringOption("line pattern"); }
        }

        /// <summary>
        /// Gets or sets the line weight option for this segment.
        /// </summary>
        /// <value>The line weight option.</value>
        public double LineWeight
        {
            get { return GetFloatOption("line weight"); }
            // Values wider than single precision are rounded when cast to float.
            set { SetFloatOption("line weight", (Single)value); }
        }

        /// <summary>
        /// Gets the effective line weight option.
        /// </summary>
        /// <value>The line weight option.</value>
        public double NetLineWeight
        {
            get { return GetNetFloatOption("line weight"); }
        }

        /// <summary>
        /// Gets or sets the variable line weight option for this segment.
        /// </summary>
        /// <value>The variable line weight option.</value>
        public string VariableLineWeight
        {
            // This shares the "line weight" option with LineWeight and reads it as text, so both
            // properties show the same setting.
            get { return GetStringOption("line weight"); }
            set { SetStringOption("line weight", value); }
        }

        /// <summary>
        /// Gets the effective variable line weight option.
        /// </summary>
        /// <value>The variable line weight option.</value>
        public string NetVariableLineWeight
        {
            get { return GetNetStringOption("line weight"); }
        }

        /// <summary>
        /// Gets or sets the edge pattern option for this segment.
        /// </summary>
        /// <value>The edge pattern option.</value>
        public string EdgePattern
        {
            get { return GetStringOption("edge pattern"); }
            set { SetStringOption("edge pattern", value); }
        }

        /// <summary>
        /// Gets the edge pattern option.
        /// </summary>
        /// <value>The edge pattern option.</value>
        public string NetEdgePattern
        {
            get { return GetNetStringOption("edge pattern"); }
        }

        /// <summary>
        /// Gets or sets the edge weight option for this segment.
        /// </summary>
        /// <value>The edge weight option.</value>
        public double EdgeWeight
        {
            get { return GetFloatOption("edge weight"); }
            set { SetFloatOption("edge weight", (Single)value); }
        }

        /// <summary>
        /// Gets the effective edge weight option.
        /// </summary>
        /// <value>The edge weight option.</value>
        public double NetEdgeWeight
        {
            get { return GetNetFloatOption("edge weight"); }
        }

        /// <summary>
        /// Gets or sets the variable edge weight option for this segment.
        /// </summary>
        /// <value>The variable edge weight option.</value>
        public string VariableEdgeWeight
        {
            // This shares the "edge weight" option with EdgeWeight and reads it as text.
            get { return GetStringOption("edge weight"); }
            set { SetStringOption("edge weight", value); }
        }

        /// <summary>
        /// Gets the effective variable edge weight option.
        /// </summary>
        /// <value>The variable edge weight option.</value>
        public string NetVariableEdgeWeight
        {
            get { return GetNetStringOption("edge weight"); }
        }

        /// <summary>
        /// Gets or sets the face pattern option for this segment.
        /// </summary>
        /// <value>The face pattern option.</value>
        public string FacePattern
        {
            get { return GetStringOption("face pattern"); }
            set { SetStringOption("face pattern", value); }
        }

        /// <summary>
        /// Gets the effective face pattern option.
        /// </summary>
        /// <value>The face pattern option.</value>
        public string NetFacePattern
        {
            get { return GetNetStringOption("face pattern"); }
        }

        /// <summary>
        /// Gets or sets the selectablity option for this segment.
        /// </summary>
        /// <value>The selectablity option.</value>
        public string Selectability
        {
            get { return GetStringOption("selectability"); }
            set { SetStringOption("selectability", value); }
        }

        /// <summary>
        /// Gets the effective selectablity option.
        /// </summary>
        /// <value>The selectablity option.</value>
        public string NetSelectability
        {
            get { return GetNetStringOption("selectability"); }
        }

        /// <summary>
        /// Gets or sets the handedness option for this segment.
        /// </summary>
        /// <value>The handedness option.</value>
        public string Handedness
        {
            get { return GetStringOption("handedness"); }
            set { SetStringOption("handedness", value); }
        }

        /// <summary>
        /// Gets the effective handedness option.
        /// </summary>
        /// <value>The handedness option.</value>
        public string NetHandedness
        {
            get { return GetNetStringOption("handedness"); }
        }

        /// <summary>
        /// Gets or sets the heuristics option for this segment.
        /// </summary>
        /// <value>The heuristics option.</value>
        public string Heuristics
        {
            get { return GetStringOption("heuristics"); }
            set { SetStringOption("heuristics", value); }
        }

        /// <summary>
        /// Gets the effective heuristics option.
        /// </summary>
        /// <value>The heuristics option.</value>
        public string NetHeuristics
        {
            get { return GetNetStringOption("heuristics"); }
        }

        /// <summary>
        /// Gets or sets the text alignment option for this segment.
        /// </summary>
        /// <value>The text alignment option.</value>
        public string TextAlignment
        {
            get { return GetStringOption("text alignment"); }
            set { SetStringOption("text alignment", value); }
        }

        /// <summary>
        /// Gets the effective text alignment option.
        /// </summary>
        /// <value>The text alignment option.</value>
        public string NetTextAlignment
        {
            get { return GetNetStringOption("text alignment"); }
        }

        /// <summary>
        /// Gets or sets the text font option for this segment.
        /// </summary>
        /// <value>The text font option.</value>
        public string TextFont
        {
            get { return GetStringOption("text font"); }
            set { SetStringOption("text font", value); }
        }

        /// <summary>
        /// Gets the effective text font option.
        /// </summary>
        /// <value>The text font option.</value>
        public string NetTextFont
        {
            get { return GetNetStringOption("text font"); }
        }

        /// <summary>
        /// Gets or sets the text spacing option for this segment.
        /// </summary>
        /// <value>The text spacing option.</value>
        public double TextSpacing
        {
            get { return GetFloatOption("text spacing"); }
            set { SetFloatOption("text spacing", (Single)value); }
        }

        /// <summary>
        /// Gets the effective text spacing option.
        /// </summary>
        /// <value>The text spacing option.</value>
        public double NetTextSpacing
        {
            get { return GetNetFloatOption("text spacing"); }
        }

        /// <summary>
        /// Sets the text path option.
        /// </summary>
        /// <value>The text path.</value>
        public Vector3 TextPath
        {
            set
            {
                // A vector that is not valid clears the text path on this segment instead of
                // setting it.
                if (value.IsValid())
                {
                    // The text path is addressed by KeyName, while the matrix, window and other
                    // Q-calls here use Path.
                    using (StringPtr path = KeyName)
                        HC_QSet_Text_Path(path, value.x, value.y, value.z);
                }
                else
                {
                    using (StringPtr path = KeyName)
                        HC_QUnSet_Text_Path(path);
                }
            }
        }

        /// <summary>
        /// Gets or sets the marker size option for this segment.
        /// </summary>
        /// <value>The marker size option.</value>
        public double MarkerSize
        {
            get { return GetFloatOption("marker size"); }
            set { SetFloatOption("marker size", (Single)value); }
        }

        /// <summary>
        /// Gets the effective marker size option.
        /// </summary>
        /// <value>The marker size option.</value>
        public double NetMarkerSize
        {
            get { return GetNetFloatOption("marker size"); }
        }

        /// <summary>
        /// Gets or sets the variable marker size option for this segment.
        /// </summary>
        /// <value>The variable marker size option.</value>
        public string VariableMarkerSize
        {
            // This shares the "marker size" option with MarkerSize and reads it as text.
            get { return GetStringOption("marker size"); }
            set { SetStringOption("marker size", value); }
        }

        /// <summary>
        /// Gets the effective variable marker size option.
        /// </summary>
        /// <value>The variable marker size option.</value>
        public string NetVariableMarkerSize
        {
            get { return GetNetStringOption("marker size"); }
        }

        /// <summary>
        /// Gets or sets the marker symbol option for this segment.
        /// </summary>
        /// <value>The marker symbol option.</value>
        public string MarkerSymbol
        {
            get { return GetStringOption("marker symbol"); }
            set { SetStringOption("marker symbol", value); }
        }

        /// <summary>
        /// Gets the effective marker symbol option.
        /// </summary>
        /// <value>The marker symbol option.</value>
        public string NetMarkerSymbol
        {
            get { return GetNetStringOption("marker symbol"); }
        }

        /// <summary>
        /// Gets or sets the driver options for this segment.
        /// </summary>
        /// <value>The driver options.</value>
        public string DriverOptions
        {
            get { return GetStringOption("driver options"); }
            set { SetStringOption("driver options", value); }
        }

        /// <summary>
        /// Gets the effective driver options.
        /// </summary>
        /// <value>The driver options.</value>
        public string NetDriverOptions
        {
            get { return GetNetStringOption("driver options"); }
        }

        /// <summary>
        /// Sets the UNICODE options for this segment.
        /// </summary>
        /// <value>The UNICODE options.</value>
        public string UnicodeOptions
        {
            set { SetStringOption("unicode options", value); }
        }

        /// <summary>
        /// Gets or sets the user options for this segment.
        /// </summary>
        /// <value>The user options.</value>
        public string UserOptions
        {
            get { return GetStringOption("user options"); }
            set { SetStringOption("user options", value); }
        }

        /// <summary>
        /// Gets the effective user options.
        /// </summary>
        /// <value>The user options.</value>
        public string NetUserOptions
        {
            get { return GetNetStringOption("user options"); }
        }


        /// <summary>
        /// Gets or sets the window pattern option for this segment.
        /// </summary>
        /// <value>The window pattern option.</value>
        public string WindowPattern
        {
            get { return GetStringOption("window pattern"); }
            set { SetStringOption("window pattern", value); }
        }

        /// <summary>
        /// Sets the float option.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="value">The value.</param>
        private void SetFloatOption(string prop, double value)
        {
            // This narrows to float and calls the float overload; without the cast it would call
            // itself forever.
            SetFloatOption(prop, (Single) value);
        }

        /// <summary>
        /// Sets the model matrix.
        /// </summary>
        /// <value>The matrix.</value>
        public Matrix4 Matrix
        {
            set
            {
                // A matrix that is not valid removes the modelling matrix instead of setting it.
                if (value.IsValid())
                {
                    // HMatrix.ToArray flattens the matrix into the array layout that the native
                    // call expects.
                    using (StringPtr path = Path)
                        HC_QSet_Modelling_Matrix(path, HMatrix.ToArray(value));
                }
                else
                {
                    using (StringPtr path = Path)
                        HC_QUnSet_Modelling_Matrix(path);
                }
            }
        }

        /// <summary>
        /// Sets the window.
        /// </summary>
        /// <value>The window.</value>
        public Rect Window
        {
            set
            {
                // A rect that is not valid removes the window from this segment.
                if (value.IsValid())
                {
                    using (StringPtr path = Path)
                        HC_QSet_Window(path, value.left, value.right, value.bottom, value.top);
                }
                else
                {
                    using (StringPtr path = Path)
                        HC_QUnSet_Window(path);
                }
            }
        }

        /// <summary>
        /// Gets the camera.
        /// </summary>
        /// <value>The camera.</value>
        public _Camera Camera
        {
            get { return _camera; }
        }

        /// <summary>
        /// Gets the texture.
        /// </summary>
        /// <value>The texture.</value>
        public _Texture Texture
        {
            get { return _texture; }
        }

        /// <summary>
        /// Returns statistics about this segment, gathered from
        /// HOOPS's model debugging utilities.
        /// </summary>
        /// <value>The statistics.</value>
        [TypeConverter(typeof (ExpandableObjectConverter))]
        public _Statistics Statistics
        {
            // Each read makes a new statistics object, which holds unmanaged memory; dispose it
            // when done.
            get { return new _Statistics(this); }
        }

        /// <summary>
        /// Computes the local bounding box for all the geometry in this
        /// segment, and all its children recursively.
        /// </summary>
        /// <value>The bounding box local.</value>
        public Box BoundingBoxLocal
        {
            get { return ComputeBoundingBoxLocal(); }
        }

        /// <summary>
        /// Computes the bounding box of the transformed box derived from <see cref="BoundingBoxLocal"/>.
        /// </summary>
        /// <value>The bounding box.</value>
        public Box BoundingBox
        {
            get { return ComputeBoundingBox(); }
        }

        /// <summary>
        /// Computes the local bounding sphere for all the geometry in this
        /// segment, and all its children recursively.
        /// </summary>
        /// <value>The bounding sphere local.</value>
        public QUADATO.Harness.MathLib.Geometries.Sphere BoundingSphereLocal
        {
            get { return ComputeBoundingSphereLocal(); }
        }

        /// <summary>
        /// Computes the spherical envelope around the <see cref="BoundingBox"/>.
        /// </summary>
        /// <value>The bounding sphere.</value>
        public QUADATO.Harness.MathLib.Geometries.Sphere BoundingSphere
        {
            get { return ComputeBoundingSphere(); }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0} path=\"{1}\"", base.ToString(), Path);
        }

        /// <summary>
        /// Creates a copy of this segment under the specified target, and
        /// returns it.
        /// </summary>
        /// <param name="target">The target.</param>
        public Segment Copy(Segment target)
        {
            // Both path strings stay alive until the copy returns; the result wraps the key of the
            // new copy under target.
            using (StringPtr targetPtr = target.Path)
            using (StringPtr path = Path)
                return new Segment(HC_Copy_Segment(path, targetPtr));
        }

        /// <summary>
        /// Deletes the segment, its contents and its children.
        /// </summary>
        public void Delete()
        {
            using (StringPtr path = Path)
                HC_Delete_Segment(path);
        }

        /// <summary>
        /// Deletes the attributes of this segment.
        /// </summary>
        public void DeleteAttributes()
        {
            using (StringPtr path = Path)
                HC_Flush_Attributes(path);
        }

        /// <summary>
        /// Deletes all children of this segment. 
        /// </summary>
        public void DeleteChildren()
        {
            // Each child is deleted through its own path, which also removes its contents and its
            // children.
            foreach (Segment child in Children)
            {
                child.Delete();
            }
        }

        /// <summary>
        /// Deletes the contents of this segment.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public void DeleteContents(String filter)
        {
            using (StringPtr path = Path)
            using (StringPtr f = filter)
                HC_Flush_Contents(path, f);
        }

        /// <summary>
        /// Deletes the geometry in this segment.
        /// </summary>
        public void DeleteGeometry()
        {
            // When there is no geometry the flush call is skipped.
            if (Geometries.Count > 0)
            {
                using (StringPtr path = Path)
                    HC_Flush_Geometry(path);
            }
        }

        /// <summary>
        /// Moves the segment at the specified path into the path specified as the new path.
        /// </summary>
        /// <param name="oldPath">The original/old path.</param>
        /// <param name="newPath">The new path.</param>
        public static void Move(string oldPath, string newPath)
        {
            using (StringPtr n = newPath)
            using (StringPtr o = oldPath)
                HC_Move_Segment(o, n);
        }

        /// <summary>
        /// Moves this segment to the specified new parent.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        public void Move(Segment newParent)
        {
            // The segment moves by key, so its key stays the same while its path changes.
            using (StringPtr path = newParent.Path)
                HC_Move_By_Key(_key, path);
        }

        /// <summary>
        /// Renames the segment at the specified path to the new path.
        /// </summary>
        /// <param name="oldPath">The original/old path.</param>
        /// <param name="newPath">The new path.</param>
        public static void Rename(string oldPath, string newPath)
        {
            using (StringPtr n = newPath)
            using (StringPtr o = oldPath)
                HC_Rename_Segment(o, n);
        }

        /// <summary>
        /// Renames this segment to the new path.
        /// </summary>
        /// <param name="newPath">The new path.</param>
        public void Rename(string newPath)
        {
            using (StringPtr n = newPath)
            using (StringPtr path = Path)
                HC_Rename_Segment(path, n);
        }

        /// <summary>
        /// Returns the path without <see cref="Name"/>.
        /// </summary>
        /// <returns>
        /// The path without <see cref="Name"/>.
        /// </returns>
        public string GetPathWithoutName()
        {
            // Every part except the last is rebuilt with a trailing slash, so "/a/b/c" gives
            // "/a/b/" and a name with no slash gives "".
            var parts = Path.Split('/');
            var sb = new StringBuilder();
            // The split has at least one part, so this loop runs zero times for a path with no
            // slash.
            for (int i = 0; i < parts.Length - 1; i++)
                sb.Append(parts[i] + "/");
            return sb.ToString();
        }

        /// <summary>
        /// Sets the rendering options mask transform camera, scale model.
        /// </summary>
        public void MakeNonScalable()
        {
            // A sibling named "nonscalable" is created or opened next to this segment in the same
            // parent.
            var seg = new Segment(GetPathWithoutName() + "nonscalable");
            const string value = @"mask transform = (camera = scale, model = scale)";
            seg.SetStringOption("rendering options", value);
            // The order matters: first the children of this segment move under the nonscalable
            // sibling, then the sibling moves back under this segment. With the steps swapped the
            // sibling would be moved inside itself.
            Rename(Path + "/*", seg.Path + "/*");
            Rename(seg.Path, Path + "/*");
        }

        /// <summary>
        /// Sets the color map.
        /// </summary>
        /// <param name="colors">The colors.</param>
        public void SetColorMap(string colors)
        {
            // The color map is set on the currently open segment, so this segment is opened around
            // the call.
            HC_Open_Segment_By_Key(_key);
            using (StringPtr c = colors)
                HC_Set_Color_Map(c);
            HC_Close_Segment();
        }

        /// <summary>
        /// Translates segment contents about this origin by this offset.
        /// </summary>
        /// <param name="t">The translation.</param>
        public void TranslateBy(Vector3 t)
        {
            // These asserts only run in debug builds; a release build passes invalid vectors on to
            // the native call.
            Debug.Assert(t.IsValid());
            using (StringPtr p = Path)
                HC_QTranslate_Object(p, t.x, t.y , t.z);
        }

        /// <summary>
        /// Rotates segment contents about this origin by the given angle.
        /// </summary>
        /// <param name="r">The rotate.</param>
        public void RotateBy(Vector3 r)
        {
            Debug.Assert(r.IsValid());
            using (StringPtr p = Path)
                HC_QRotate_Object(p, r.x, r.y, r.z);
        }

        /// <summary>
        /// Scales segment contents about this origin by the given scale factor.
        /// </summary>
        /// <param name="s">The scale.</param>
        public void ScaleBy(Vector3 s)
        {
            Debug.Assert(s.IsValid());
            using (StringPtr p = Path)
                HC_QScale_Object(p, s.x, s.y, s.z);
        }

        /// <summary>
        /// Multiplies segment's modelling matrix this matrix.
        /// </summary>
        /// <param name="m">the matrix.</param>
        public void TransformBy(Matrix4 m)
        {
            // The matrix is appended to the existing modelling matrix, not put in its place.
            Debug.Assert(m.IsValid());
            using (StringPtr p = Path)
                HC_QAppend_Modelling_Matrix(p, HMatrix.ToArray(m));
        }

        /// <summary>
        /// Maps an image point in an orthographic pixel space
        /// into a point on a plane perpendicular to the view direction.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        /// <param name="clipRay">The clip ray.</param>
        public Point3 PixelToWorld(Point3 point, Ray clipRay)
        {
            // The same pixel is mapped at depth 0 and depth 1, and the two world points give the
            // pick ray through that pixel.
            Point3 originPt = ComputeCoordinates(new Point3(point.x, point.y, 0), "local pixels",
                "world");
            Point3 farPt = ComputeCoordinates(new Point3(point.x, point.y, 1), "local pixels",
                "world");

            // The direction runs from the near point to the far point, so points along the ray go
            // deeper into the view.
            var direction = new Vector3(originPt, farPt);
            var worldRay = new Ray(originPt, direction);

            // The result comes from intersecting the clip ray with the pick ray, and its origin is
            // returned.
            Ray result = clipRay.Intersects(worldRay);

            return result.Origin;
        }

        /// <summary>
        /// Maps an image point in an orthographic pixel space
        /// into a point on a plane perpendicular to the view direction.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        /// <param name="clipPlane">The clip plane.</param>
        public Point3 PixelToWorld(Point3 point, Plane clipPlane)
        {
            Point3 originPt = ComputeCoordinates(new Point3(point.x, point.y, 0), 
                "local pixels", "world");
            Point3 farPt = ComputeCoordinates(new Point3(point.x, point.y, 1), 
                "local pixels", "world");

            var direction = new Vector3(originPt, farPt);
            var worldRay = new Ray(originPt, direction);

            // If the plane normal is at right angles to the ray direction, the dot product is zero
            // and the ray never meets the plane.
            Single normalDotDir = clipPlane.Normal.DotProduct(worldRay.Direction);

            if (normalDotDir.EqualsWithEps(0))
            {
                // Callers must check for Point3.Invalid before using the result.
                return Point3.Invalid; // parallel
            }

            Vector3 o = worldRay.Origin.ToVector3();
            // The ray parameter is t = (-(n·o) - d) / (n·dir). For example, with n = (0,0,1), d =
            // 0, o = (0,0,5) and dir = (0,0,-1), t = (-5 - 0) / -1 = 5, which is the point
            // (0,0,0).
            var negNormalDotOrigin = (double)(-clipPlane.Normal.DotProduct(o));
            // The division is done in double and then cast to float for GetPointOnRay.
            var t = (float)((negNormalDotOrigin - clipPlane.Constant) / normalDotDir);

            return worldRay.GetPointOnRay(t);
        }

        /// <summary>
        /// Maps an image point in an orthographic pixel space into world coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 PixelToWorld(Point3 point)
        {
            return ComputeCoordinates(point, "local pixels", "world");
        }

        /// <summary>
        /// Maps an image point in an orthographic pixel space into a point in view coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 PixelToViewpoint(Point3 point)
        {
            return ComputeCoordinates(point, "local pixels", "viewpoint");
            
        }

        /// <summary>
        /// Maps an image point in an orthographic pixel space into a point in window coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 PixelToWindow(Point3 point)
        {
            return ComputeCoordinates(point, "local pixels", "local window");
        }

        /// <summary>
        /// Maps a point in an orthogonal pixel space into a point in window coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 PixelToOuterWindow(Point3 point)
        {
            return ComputeCoordinates(point, "local pixels", "outer window");
        }
        
        /// <summary>
        /// Maps a point in world coordinates into a point in an orthogonal pixel space.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 WorldToPixel(Point3 point)
        {
            return ComputeCoordinates(point, "world", "local pixels");
        }

        /// <summary>
        /// Maps a point in world coordinates into a point in view coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 WorldToViewpoint(Point3 point)
        {
            return ComputeCoordinates(point, "world", "viewpoint");
        }

        /// <summary>
        /// Maps a point in world coordinates into a point in window coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 WorldToWindow(Point3 point)
        {
            return ComputeCoordinates(point, "world", "local window");
        }

        /// <summary>
        /// Maps a point in (zoomable model) view coordinates into a point in an orthogonal pixel space (this segment).
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 ViewpointToPixel(Point3 point)
        {
            return ComputeCoordinates(point, "viewpoint", "local pixels");
        }

        /// <summary>
        /// Maps a point in window (not windowed segment) into a point in an orthogonal pixel space.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 WindowToPixel(Point3 point)
        {
            return ComputeCoordinates(point, "local window", "local pixels");
        }

        /// <summary>
        /// Maps a point in window (not windowed segment) into a point in view coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 WindowToViewpoint(Point3 point)
        {
            return ComputeCoordinates(point, "local window", "viewpoint");
        }

        /// <summary>
        /// Maps a point in window (not windowed segment) into a point in world coordinates.
        /// </summary>
        /// <param name="point">The image point 3d.</param>
        public Point3 WindowToWorld(Point3 point)
        {
            return ComputeCoordinates(point, "local window", "world");
        }

        /// <summary>
        /// Generates all levels of detail for this segment.
        /// </summary>
        /// <param name="numOfLevels">The num of levels.</param>
        /// <param name="reductionRatio">The reduction ratio.</param>
        public void GenerateLOD(int numOfLevels, float reductionRatio)
        {
            // A level count of zero or less does nothing.
            if (numOfLevels > 0)
                _GenerateLOD(this, numOfLevels, reductionRatio);
        }

        /// <summary>
        /// <see cref="GenerateLOD"/>.
        /// </summary>
        /// <param name="seg">The seg.</param>
        /// <param name="numOfLevels">The num of levels.</param>
        /// <param name="reductionRatio">The reduction ratio.</param>
        private void _GenerateLOD(Segment seg, int numOfLevels, float reductionRatio)
        {
            // LODs are built only in segments that hold geometry, but the walk still goes into the
            // children of empty segments.
            if (seg.Geometries.Count > 0)
            {
                // The native LOD call works on the currently open segment, so each segment is
                // opened by its own key around it.
                HC_Open_Segment_By_Key(seg._key);
                HC_Generate_LOD(false, false, false, numOfLevels, reductionRatio);
                HC_Close_Segment();
            }

            // Children is read from this instance, not from seg. The two are the same on every
            // call here, because each child calls the method on itself.
            foreach (Segment child in Children)
            {
                child._GenerateLOD(child, numOfLevels, reductionRatio);
            }
        }

        /// <summary>
        /// Inserts a <see cref="Circle"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Circle"/> inserted.</returns>
        public Circle InsertCircle(Point3 center, double radius, Vector3 normal)
        {
            // The shared Geometry insert helpers add to whatever segment is currently open; the
            // finally block closes this segment even if the insert throws. The same pattern is
            // used by every insert below.
            HC_Open_Segment_By_Key(_key);
            Circle circle;
            try
            {
                circle = Geometry.InsertCircle(center, radius, normal);
            }
            finally
            {
                HC_Close_Segment();
            }
            return circle;
        }

        /// <summary>
        /// Inserts a <see cref="Circle"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Circle"/> inserted.</returns>
        public Circle InsertCircle(Point3 center, double radius)
        {
            HC_Open_Segment_By_Key(_key);
            Circle circle;
            try
            {
                circle = Geometry.InsertCircle(center, radius);
            }
            finally
            {
                HC_Close_Segment();
            }
            return circle;
        }

        /// <summary>
        /// Inserts a <see cref="Circle"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Circle"/> inserted.</returns>
        public Circle InsertCircle(Point3 p1, Point3 p2, Point3 p3)
        {
            HC_Open_Segment_By_Key(_key);
            Circle circle;
            try
            {
                circle = Geometry.InsertCircle(p1, p2, p3);
            }
            finally
            {
                HC_Close_Segment();
            }
            return circle;
        }

        /// <summary>
        /// Inserts a <see cref="Circle"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Circle"/> inserted.</returns>
        public Circle InsertCircle()
        {
            HC_Open_Segment_By_Key(_key);
            Circle circle;
            try
            {
                circle = Geometry.InsertCircle();
            }
            finally
            {
                HC_Close_Segment();
            }
            return circle;
        }

        /// <summary>
        /// Inserts a <see cref="CircularArc"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CircularArc"/> inserted.</returns>
        public CircularArc InsertCircularArc(Point3 p1, Point3 p2, Point3 p3)
        {
            HC_Open_Segment_By_Key(_key);
            CircularArc circularArc;
            try
            {
                circularArc = Geometry.InsertCircularArc(p1, p2, p3);
            }
            finally
            {
                HC_Close_Segment();
            }
            return circularArc;
        }

        /// <summary>
        /// Inserts a <see cref="CircularArc"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CircularArc"/> inserted.</returns>
        public CircularArc InsertCircularArc()
        {
            HC_Open_Segment_By_Key(_key);
            CircularArc circularArc;
            try
            {
                circularArc = Geometry.InsertCircularArc();
            }
            finally
            {
                HC_Close_Segment();
            }
            return circularArc;
        }

        /// <summary>
        /// Inserts a <see cref="CircularChord"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CircularChord"/> inserted.</returns>
        public CircularChord InsertCircularChord(Point3 p1, Point3 p2, Point3 p3)
        {
            HC_Open_Segment_By_Key(_key);
            CircularChord circularChord;
            try
            {
                circularChord = Geometry.InsertCircularChord(p1, p2, p3);
            }
            finally
            {
                HC_Close_Segment();
            }
            return circularChord;
        }

        /// <summary>
        /// Inserts a <see cref="CircularChord"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CircularChord"/> inserted.</returns>
        public CircularChord InsertCircularChord()
        {
            HC_Open_Segment_By_Key(_key);
            CircularChord circularChord;
            try
            {
                circularChord = Geometry.InsertCircularChord();
            }
            finally
            {
                HC_Close_Segment();
            }
            return circularChord;
        }

        /// <summary>
        /// Inserts a <see cref="CircularWedge"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CircularWedge"/> inserted.</returns>
        public CircularWedge InsertCircularWedge(Point3 p1, Point3 p2, Point3 p3)
        {
            HC_Open_Segment_By_Key(_key);
            CircularWedge circularWedge;
            try
            {
                circularWedge = Geometry.InsertCircularWedge(p1, p2, p3);
            }
            finally
            {
                HC_Close_Segment();
            }
            return circularWedge;
        }

        /// <summary>
        /// Inserts a <see cref="CircularWedge"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CircularWedge"/> inserted.</returns>
        public CircularWedge InsertCircularWedge()
        {
            HC_Open_Segment_By_Key(_key);
            CircularWedge circularWedge;
            try
            {
                circularWedge = Geometry.InsertCircularWedge();
            }
            finally
            {
                HC_Close_Segment();
            }
            return circularWedge;
        }

        /// <summary>
        /// Inserts a <see cref="CuttingPlane"/> into this segment.
        /// </summary>
        /// <param name="plane">The plane.</param>
        /// <returns>The <see cref="CuttingPlane"/> inserted.</returns>
        public CuttingPlane InsertCuttingPlane(Plane plane)
        {
            HC_Open_Segment_By_Key(_key);
            CuttingPlane cuttingPlane;
            try
            {
                // Only the four plane coefficients are passed on to the insert helper.
                cuttingPlane = Geometry.InsertCuttingPlane(plane.A, plane.B, plane.C, plane.D);
            }
            finally
            {
                HC_Close_Segment();
            }
            return cuttingPlane;
        }

        /// <summary>
        /// Inserts a <see cref="CuttingPlane"/> into this segment.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        /// <param name="d">The d.</param>
        /// <returns>The <see cref="CuttingPlane"/> inserted.</returns>
        public CuttingPlane InsertCuttingPlane(Single a, Single b, Single c, Single d)
        {
            HC_Open_Segment_By_Key(_key);
            CuttingPlane cuttingPlane;
            try
            {
                cuttingPlane = Geometry.InsertCuttingPlane(a, b, c, d);
            }
            finally
            {
                HC_Close_Segment();
            }
            return cuttingPlane;
        }

        /// <summary>
        /// Inserts a <see cref="CuttingPlane"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CuttingPlane"/> inserted.</returns>
        public CuttingPlane InsertCuttingPlane()
        {
            HC_Open_Segment_By_Key(_key);
            CuttingPlane cuttingPlane;
            try
            {
                cuttingPlane = Geometry.InsertCuttingPlane();
            }
            finally
            {
                HC_Close_Segment();
            }
            return cuttingPlane;
        }

        /// <summary>
        /// Inserts a <see cref="CuttingSection"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="CuttingSection"/> inserted.</returns>
        public CuttingSection InsertCuttingSection()
        {
            HC_Open_Segment_By_Key(_key);
            CuttingSection cuttingSection;
            try
            {
                cuttingSection = Geometry.InsertCuttingSection();
            }
            finally
            {
                HC_Close_Segment();
            }
            return cuttingSection;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="height">The height.</param>
        /// <returns>The <see cref="Shell"/> inserted.</returns>
        public Shell InsertCone(Point3 center, float radius, float height)
        {
            HC_Open_Segment_By_Key(_key);
            Shell cone;
            try
            {
                cone = Geometry.InsertCone(center, radius, height);
            }
            finally
            {
                HC_Close_Segment();
            }
            return cone;
        }

        /// <summary>
        /// Inserts a <see cref="Cylinder"/> into this segment.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="cap">The cap.</param>
        /// <returns>The <see cref="Cylinder"/> inserted.</returns>
        public Cylinder InsertCylinder(Point3 p1, Point3 p2, float radius, string cap)
        {
            HC_Open_Segment_By_Key(_key);
            Cylinder cylinder;
            try
            {
                cylinder = Geometry.InsertCylinder(p1, p2, radius, cap);
            }
            finally
            {
                HC_Close_Segment();
            }
            return cylinder;
        }

        /// <summary>
        /// Inserts a <see cref="Cylinder"/> into this segment.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="radius">The radius.</param>
        /// <returns>The <see cref="Cylinder"/> inserted.</returns>
        public Cylinder InsertCylinder(Point3 p1, Point3 p2, float radius)
        {
            HC_Open_Segment_By_Key(_key);
            Cylinder cylinder;
            try
            {
                cylinder = Geometry.InsertCylinder(p1, p2, radius);
            }
            finally
            {
                HC_Close_Segment();
            }
            return cylinder;
        }

        /// <summary>
        /// Inserts a <see cref="Cylinder"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Cylinder"/> inserted.</returns>
        public Cylinder InsertCylinder()
        {
            HC_Open_Segment_By_Key(_key);
            Cylinder cylinder;
            try
            {
                cylinder = Geometry.InsertCylinder();
            }
            finally
            {
                HC_Close_Segment();
            }
            return cylinder;
        }

        /// <summary>
        /// Inserts an <see cref="Ellipse"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Ellipse"/> inserted.</returns>
        public Ellipse InsertEllipse(Point3 ctr, Point3 major, Point3 minor)
        {
            HC_Open_Segment_By_Key(_key);
            Ellipse ellipse;
            try
            {
                ellipse = Geometry.InsertEllipse(ctr, major, minor);
            }
            finally
            {
                HC_Close_Segment();
            }
            return ellipse;
        }

        /// <summary>
        /// Inserts an <see cref="Ellipse"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Ellipse"/> inserted.</returns>
        public Ellipse InsertEllipse()
        {
            HC_Open_Segment_By_Key(_key);
            Ellipse ellipse;
            try
            {
                ellipse = Geometry.InsertEllipse();
            }
            finally
            {
                HC_Close_Segment();
            }
            return ellipse;
        }

        /// <summary>
        /// Inserts an <see cref="EllipticalArc"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="EllipticalArc"/> inserted.</returns>
        public EllipticalArc InsertEllipticalArc(Point3 center, Point3 major, Point3 minor, Single start, Single end)
        {
            HC_Open_Segment_By_Key(_key);
            EllipticalArc ellipticalArc;
            try
            {
                ellipticalArc = Geometry.InsertEllipticalArc(center, major, minor, start, end);
            }
            finally
            {
                HC_Close_Segment();
            }
            return ellipticalArc;
        }

        /// <summary>
        /// Inserts an <see cref="EllipticalArc"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="EllipticalArc"/> inserted.</returns>
        public EllipticalArc InsertEllipticalArc()
        {
            HC_Open_Segment_By_Key(_key);
            EllipticalArc ellipticalArc;
            try
            {
                ellipticalArc = Geometry.InsertEllipticalArc();
            }
            finally
            {
                HC_Close_Segment();
            }
            return ellipticalArc;
        }

        /// <summary>
        /// Inserts a <see cref="Grid"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Grid"/> inserted.</returns>
        public Grid InsertGrid()
        {
            HC_Open_Segment_By_Key(_key);
            Grid grid;
            try
            {
                grid = Geometry.InsertGrid();
            }
            finally
            {
                HC_Close_Segment();
            }
            return grid;
        }

        /// <summary>
        /// Inserts a <see cref="Grid"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Grid"/> inserted.</returns>
        public Grid InsertGridRectangular(Point3 origin, Point3 ref1, Point3 ref2, int count1, int count2)
        {
            HC_Open_Segment_By_Key(_key);
            Grid grid;
            try
            {
                // The last argument picks the grid kind: false here for a rectangular grid, true
                // in InsertGridRadial.
                grid = Geometry.InsertGrid(origin, ref1, ref2, count1, count2, false);
            }
            finally
            {
                HC_Close_Segment();
            }
            return grid;
        }

        /// <summary>
        /// Inserts a <see cref="Grid"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Grid"/> inserted.</returns>
        public Grid InsertGridRadial(Point3 origin, Point3 ref1, Point3 ref2, int count1, int count2)
        {
            HC_Open_Segment_By_Key(_key);
            Grid grid;
            try
            {
                grid = Geometry.InsertGrid(origin, ref1, ref2, count1, count2, true);
            }
            finally
            {
                HC_Close_Segment();
            }
            return grid;
        } 

        /// <summary>
        /// Inserts a named <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="name">Label the image will have when it is inserted into the segment.</param>
        /// <param name="center">Image center point</param>
        /// <param name="filename">Name of the image file to load.</param>
        /// <returns>This method returns the inserted Image object.</returns>
        public Image InsertImage(string name, Point3 center, string filename)
        {
            HC_Open_Segment_By_Key(_key);
            Image image;
            try
            {
                image = Geometry.InsertImage(name, center, filename);
            }
            finally
            {
                HC_Close_Segment();
            }
            return image;
        }

        /// <summary>
        /// Inserts a named <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="name">Label the image will have when it is inserted into the segment.</param>
        /// <param name="center">Image center point</param>
        /// <param name="pixels">The pixels.</param>
        /// <returns>This method returns the inserted Image object.</returns>
        public Image InsertImage(string name, Point3 center, FlexColor[,] pixels)
        {
            HC_Open_Segment_By_Key(_key);
            Image image;
            try
            {
                image = Geometry.InsertImage(name, center, pixels);
            }
            finally
            {
                HC_Close_Segment();
            }
            return image;
        }

        /// <summary>
        /// Inserts an <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="name">the image name.</param>
        /// <param name="center">The center.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns>The <see cref="Image"/> inserted.</returns>
        public Image InsertImage(string name, Point3 center, Int32 width, Int32 height)
        {
            HC_Open_Segment_By_Key(_key);
            Image image;
            try
            {
                // No pixel data is passed, so the image is inserted with only its size and name.
                image = Geometry.InsertImage(name, center, width, height, null);
            }
            finally
            {
                HC_Close_Segment();
            }
            return image;
        }

        /// <summary>
        /// Inserts an <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>The <see cref="Image"/> inserted.</returns>
        public Image InsertImage(Point3 center, string filename)
        {
            HC_Open_Segment_By_Key(_key);
            Image image;
            try
            {
                image = Geometry.InsertImage(string.Empty, center, filename);
            }
            finally
            {
                HC_Close_Segment();
            }
            return image;
        }

        /// <summary>
        /// Inserts an <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="pixels">The pixels.</param>
        /// <returns>The <see cref="Image"/> inserted.</returns>
        public Image InsertImage(Point3 center, FlexColor[,] pixels)
        {
            HC_Open_Segment_By_Key(_key);
            Image image;
            try
            {
                image = Geometry.InsertImage(string.Empty, center, pixels);
            }
            finally
            {
                HC_Close_Segment();
            }
            return image;
        }

        /// <summary>
        /// Inserts an <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>The <see cref="Image"/> inserted.</returns>
        public Image InsertImage(string filename)
        {
            // With no center given, the image is placed at the origin.
            return InsertImage(Point3.Zero, filename);
        }

        /// <summary>
        /// Inserts an <see cref="Image"/> into this segment.
        /// </summary>
        /// <param name="pixels">The pixels.</param>
        /// <returns>The <see cref="Image"/> inserted.</returns>
        public Image InsertImage(FlexColor[,] pixels)
        {
            return InsertImage(Point3.Zero, pixels);
        }

        /// <summary>
        /// Inserts an <see cref="Image"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Image"/> inserted.</returns>
        public Image InsertImage()
        {
            HC_Open_Segment_By_Key(_key);
            Image image;
            try
            {
                image = Geometry.InsertImage();
            }
            finally
            {
                HC_Close_Segment();
            }
            return image;
        }

        /// <summary>
        /// Inserts a <see cref="Line"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>The <see cref="Line"/> inserted.</returns>
        public Line InsertLine(Point3[] points, int offset)
        {
            HC_Open_Segment_By_Key(_key);
            Line line;
            try
            {
                line = Geometry.InsertLine(points, offset);
            }
            finally
            {
                HC_Close_Segment();
            }
            return line;
        }

        /// <summary>
        /// Inserts a <see cref="Line"/> into this segment.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The <see cref="Line"/> inserted.</returns>
        public Line InsertLine(Point3 a, Point3 b)
        {
            HC_Open_Segment_By_Key(_key);
            Line line;
            try
            {
                line = Geometry.InsertLine(a, b);
            }
            finally
            {
                HC_Close_Segment();
            }
            return line;
        }

        /// <summary>
        /// Inserts a <see cref="Line"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Line"/> inserted.</returns>
        public Line InsertLine()
        {
            HC_Open_Segment_By_Key(_key);
            Line line;
            try
            {
                line = Geometry.InsertLine();
            }
            finally
            {
                HC_Close_Segment();
            }
            return line;
        }

        /// <summary>
        /// Inserts a <see cref="Marker"/> into this segment.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The <see cref="Marker"/> inserted.</returns>
        public Marker InsertMarker(Point3 point)
        {
            HC_Open_Segment_By_Key(_key);
            Marker marker;
            try
            {
                marker = Geometry.InsertMarker(point);
            }
            finally
            {
                HC_Close_Segment();
            }
            return marker;
        }

        /// <summary>
        /// Inserts a <see cref="Marker"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Marker"/> inserted.</returns>
        public Marker InsertMarker()
        {
            HC_Open_Segment_By_Key(_key);
            Marker marker;
            try
            {
                marker = Geometry.InsertMarker();
            }
            finally
            {
                HC_Close_Segment();
            }
            return marker;
        }

        /// <summary>
        /// Inserts a <see cref="Mesh"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="tcoords">The tcoords.</param>
        /// <returns>The <see cref="Mesh"/> inserted.</returns>
        public Mesh InsertMesh(Point3[,] points, TCoord[,] tcoords)
        {
            HC_Open_Segment_By_Key(_key);
            Mesh mesh;
            try
            {
                mesh = Geometry.InsertMesh(points, tcoords);
            }
            finally
            {
                HC_Close_Segment();
            }
            return mesh;
        }

        /// <summary>
        /// Inserts a <see cref="Mesh"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The <see cref="Mesh"/> inserted.</returns>
        public Mesh InsertMesh(Point3[,] points)
        {
            HC_Open_Segment_By_Key(_key);
            Mesh mesh;
            try
            {
                mesh = Geometry.InsertMesh(points, null);
            }
            finally
            {
                HC_Close_Segment();
            }
            return mesh;
        }

        /// <summary>
        /// Inserts a <see cref="Mesh"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Mesh"/> inserted.</returns>
        public Mesh InsertMesh()
        {
            HC_Open_Segment_By_Key(_key);
            Mesh mesh;
            try
            {
                mesh = Geometry.InsertMesh();
            }
            finally
            {
                HC_Close_Segment();
            }
            return mesh;
        }

        /// <summary>
        /// Inserts a <see cref="NurbsCurve"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="NurbsCurve"/> inserted.</returns>
        public NurbsCurve InsertNurbsCurve(int degree, Point3[] points, Single[] weights, Single[] knots, double start, double end)
        {
            HC_Open_Segment_By_Key(_key);
            NurbsCurve curve;
            try
            {
                curve = Geometry.InsertNurbsCurve(degree, points, weights, knots, start, end);
            }
            finally
            {
                HC_Close_Segment();
            }
            return curve;
        }

        /// <summary>
        /// Inserts a <see cref="NurbsCurve"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="NurbsCurve"/> inserted.</returns>
        public NurbsCurve InsertNurbsCurve()
        {
            HC_Open_Segment_By_Key(_key);
            NurbsCurve curve;
            try
            {
                curve = Geometry.InsertNurbsCurve();
            }
            finally
            {
                HC_Close_Segment();
            }
            return curve;
        }

        /// <summary>
        /// Inserts a <see cref="NurbsSurface"/> into this segment.
        /// </summary>
        /// <param name="u_degree">The u_degree.</param>
        /// <param name="v_degree">The v_degree.</param>
        /// <param name="points">The points.</param>
        /// <param name="weights">The weights.</param>
        /// <param name="u_knots">The u_knots.</param>
        /// <param name="v_knots">The v_knots.</param>
        /// <returns>The <see cref="NurbsSurface"/> inserted.</returns>
        public NurbsSurface InsertNurbsSurface(int u_degree, int v_degree, Point3[,] points, Single[] weights, Single[] u_knots, Single[] v_knots)
        {
            HC_Open_Segment_By_Key(_key);
            NurbsSurface surface;
            try
            {
                surface = Geometry.InsertNurbsSurface(u_degree, v_degree, points, weights, u_knots, v_knots);
            }
            finally
            {
                HC_Close_Segment();
            }
            return surface;
        }

        /// <summary>
        /// Inserts a <see cref="NurbsSurface"/> into this segment.
        /// </summary>
        /// <param name="u_degree">The u_degree.</param>
        /// <param name="v_degree">The v_degree.</param>
        /// <param name="u_count">The u_count.</param>
        /// <param name="v_count">The v_count.</param>
        /// <param name="points">The points.</param>
        /// <param name="weights">The weights.</param>
        /// <param name="u_knots">The u_knots.</param>
        /// <param name="v_knots">The v_knots.</param>
        /// <returns>The <see cref="NurbsSurface"/> inserted.</returns>
        public NurbsSurface InsertNurbsSurface(int u_degree, int v_degree, int u_count, int v_count, Point3[] points, Single[] weights, Single[] u_knots, Single[] v_knots)
        {
            HC_Open_Segment_By_Key(_key);
            NurbsSurface surface;
            try
            {
                surface = Geometry.InsertNurbsSurface(u_degree, v_degree, u_count, v_count, points, weights, u_knots, v_knots);
            }
            finally
            {
                HC_Close_Segment();
            }
            return surface;
        }

        /// <summary>
        /// Inserts a <see cref="NurbsSurface"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="NurbsSurface"/> inserted.</returns>
        public NurbsSurface InsertNurbsSurface()
        {
            HC_Open_Segment_By_Key(_key);
            NurbsSurface surface;
            try
            {
                surface = Geometry.InsertNurbsSurface();
            }
            finally
            {
                HC_Close_Segment();
            }
            return surface;
        }

        /// <summary>
        /// Inserts a <see cref="Polycylinder"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="radii">The radii.</param>
        /// <param name="cap">The cap.</param>
        /// <returns>The <see cref="Polycylinder"/> inserted.</returns>
        public Polycylinder InsertPolycylinder(Point3[] points, Single[] radii, string cap)
        {
            HC_Open_Segment_By_Key(_key);
            Polycylinder polycylinder;
            try
            {
                polycylinder = Geometry.InsertPolycylinder(points, radii, cap);
            }
            finally
            {
                HC_Close_Segment();
            }
            return polycylinder;
        }

        /// <summary>
        /// Inserts a <see cref="Polycylinder"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Polycylinder"/> inserted.</returns>
        public Polycylinder InsertPolycylinder()
        {
            HC_Open_Segment_By_Key(_key);
            Polycylinder polycylinder;
            try
            {
                polycylinder = Geometry.InsertPolycylinder();
            }
            finally
            {
                HC_Close_Segment();
            }
            return polycylinder;
        }

        /// <summary>
        /// Inserts a <see cref="Polyline"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The <see cref="Polyline"/> inserted.</returns>
        public Polyline InsertPolyline(Point3[] points)
        {
            HC_Open_Segment_By_Key(_key);
            Polyline polyline;
            try
            {
                polyline = Geometry.InsertPolyline(points);
            }
            finally
            {
                HC_Close_Segment();
            }
            return polyline;
        }

        /// <summary>
        /// Inserts a <see cref="Polyline"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Polyline"/> inserted.</returns>
        public Polyline InsertPolyline()
        {
            HC_Open_Segment_By_Key(_key);
            Polyline polyline;
            try
            {
                polyline = Geometry.InsertPolyline();
            }
            finally
            {
                HC_Close_Segment();
            }
            return polyline;
        }

        /// <summary>
        /// Inserts a <see cref="Polygon"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The <see cref="Polygon"/> inserted.</returns>
        public Polygon InsertPolygon(Point3[] points)
        {
            HC_Open_Segment_By_Key(_key);
            Polygon polygon;
            try
            {
                polygon = Geometry.InsertPolygon(points);
            }
            finally
            {
                HC_Close_Segment();
            }
            return polygon;
        }

        /// <summary>
        /// Inserts a <see cref="Polygon"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Polygon"/> inserted.</returns>
        public Polygon InsertPolygon()
        {
            HC_Open_Segment_By_Key(_key);
            Polygon polygon;
            try
            {
                polygon = Geometry.InsertPolygon();
            }
            finally
            {
                HC_Close_Segment();
            }
            return polygon;
        }

        /// <summary>
        /// Inserts a rectangle into this segment.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="fill">if set to <c>true</c> [fill].</param>
        /// <returns>
        /// The newly inserted rect <see cref="Polyline"/>.
        /// </returns>
        public Polyline InsertRectangle(Rect rect, [MarshalAs(UnmanagedType.U1)] Boolean fill)
        {
            // This call works by path and does not open the segment. The bool is sent as 1 or 0.
            using (StringPtr path = Path)
                return new Polyline(HC_Insert_Rectangle(path, rect.left, rect.top, rect.right, rect.bottom, fill ? 1 : 0, false));
        }

        /// <summary>
        /// Inserts the rectangle.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns>The newly inserted rect <see cref="Polyline"/>.</returns>
        public Polyline InsertRectangle(Rect rect)
        {
            return InsertRectangle(rect, false);
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="options">The options.</param>
        /// <returns>The <see cref="Shell"/> inserted.</returns>
        public Shell InsertShell(Geometry geometry, String options)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(geometry, options);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }


        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <returns>The <see cref="Shell"/> inserted.</returns>
        public Shell InsertShell(Geometry geometry)
        {
            return InsertShell(geometry, String.Empty);
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="normals">The normals.</param>
        /// <param name="tcoords">The tcoords.</param>
        /// <param name="optimize">if set to <c>true</c> then treats the faces as an updateable array fragmental.</param>
        /// <param name="numOfLODLevels">The num of LOD levels.</param>
        /// <param name="reductionRatio">The reduction ratio.</param>
        /// <returns>
        /// The <see cref="Shell"/> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, Vector3[] normals, TCoord[] tcoords,
            [MarshalAs(UnmanagedType.U1)] Boolean optimize, int numOfLODLevels, float reductionRatio)
        {
            // LODs are generated after the shell is inserted, so the new shell is included in
            // them.
            var shell = InsertShell(points, faces, normals, tcoords, optimize);
            if (numOfLODLevels > 0)
            {
                // The open and close here are nested around _GenerateLOD, which opens and closes
                // each segment again by key.
                HC_Open_Segment_By_Key(_key);
                _GenerateLOD(this, numOfLODLevels, reductionRatio);
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="normals">The normals.</param>
        /// <param name="numOfLODLevels">The num of LOD levels.</param>
        /// <param name="reductionRatio">The reduction ratio.</param>
        /// <returns>
        /// The <see cref="Shell"/> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, Vector3[] normals, int numOfLODLevels, float reductionRatio)
        {
            // Normals are passed and texture coordinates are null; optimize is always false in
            // this overload.
            var shell = InsertShell(points, faces, normals, null, false);
            if (numOfLODLevels > 0)
            {
                HC_Open_Segment_By_Key(_key);
                _GenerateLOD(this, numOfLODLevels, reductionRatio);
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="tcoords">The tcoords.</param>
        /// <param name="numOfLODLevels">The num of LOD levels.</param>
        /// <param name="reductionRatio">The reduction ratio.</param>
        /// <returns>
        /// The <see cref="Shell"/> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, TCoord[] tcoords, int numOfLODLevels, float reductionRatio)
        {
            var shell = InsertShell(points, faces, null, tcoords, false);
            if (numOfLODLevels > 0)
            {
                HC_Open_Segment_By_Key(_key);
                _GenerateLOD(this, numOfLODLevels, reductionRatio);
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="numOfLODLevels">The num of LOD levels.</param>
        /// <param name="reductionRatio">The reduction ratio.</param>
        /// <returns>
        /// The <see cref="Shell"/> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, int numOfLODLevels, float reductionRatio)
        {
            var shell = InsertShell(points, faces, null, null, false);
            if (numOfLODLevels > 0)
            {
                HC_Open_Segment_By_Key(_key);
                _GenerateLOD(this, numOfLODLevels, reductionRatio);
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="normals">The normals.</param>
        /// <param name="tcoords">The tcoords.</param>
        /// <param name="optimize">if set to <c>true</c> then treats the faces as an updateable array fragmental.</param>
        /// <returns>
        /// the <see cref="Shell" /> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, Vector3[] normals, TCoord[] tcoords, [MarshalAs(UnmanagedType.U1)] Boolean optimize)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, normals, tcoords, optimize);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="tcoords">The tcoords.</param>
        /// <param name="optimize">if set to <c>true</c> then treats the faces as an updateable array fragmental.</param>
        /// <returns>
        /// The <see cref="Shell"/> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, TCoord[] tcoords, [MarshalAs(UnmanagedType.U1)] Boolean optimize)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, null, tcoords, optimize);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="normals">The normals.</param>
        /// <param name="optimize">if set to <c>true</c> [optimize].</param>
        /// <returns>
        /// The <see cref="Shell"/> that was inserted.
        /// </returns>
        public Shell InsertShell(Point3[] points, int[] faces, Vector3[] normals, [MarshalAs(UnmanagedType.U1)] Boolean optimize)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, normals, null, optimize);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="tcoords">The tcoords.</param>
        /// <returns>The <see cref="Shell"/> that was inserted.</returns>
        public Shell InsertShell(Point3[] points, int[] faces, TCoord[] tcoords)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, null, tcoords, false);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="normals">The normals.</param>
        /// <returns>The <see cref="Shell"/> that was inserted.</returns>
        public Shell InsertShell(Point3[] points, int[] faces, Vector3[] normals)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, normals, null, false);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <param name="optimize">if set to <c>true</c> [optimize].</param>
        /// <returns>The <see cref="Shell"/> that was inserted.</returns>
        public Shell InsertShell(Point3[] points, int[] faces, [MarshalAs(UnmanagedType.U1)] Boolean optimize)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, null, null, optimize);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }


        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="faces">The faces.</param>
        /// <returns>The <see cref="Shell"/> that was inserted.</returns>
        public Shell InsertShell(Point3[] points, int[] faces)
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell(points, faces, null, null, false);
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Shell"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Shell"/> inserted.</returns>
        public Shell InsertShell()
        {
            HC_Open_Segment_By_Key(_key);
            Shell shell;
            try
            {
                shell = Geometry.InsertShell();
            }
            finally
            {
                HC_Close_Segment();
            }
            return shell;
        }

        /// <summary>
        /// Inserts a <see cref="Sphere"/> into this segment.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="ortho">The ortho.</param>
        /// <returns>The <see cref="Sphere"/> inserted.</returns>
        public Sphere InsertSphere(Point3 center, double radius, Vector3 axis, Vector3 ortho)
        {
            HC_Open_Segment_By_Key(_key);
            Sphere sphere;
            try
            {
                sphere = Geometry.InsertSphere(center, radius, axis, ortho);
            }
            finally
            {
                HC_Close_Segment();
            }
            return sphere;
        }

        /// <summary>
        /// Inserts a <see cref="Sphere"/> into this segment.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <returns>The <see cref="Sphere"/> inserted.</returns>
        public Sphere InsertSphere(Point3 center, double radius)
        {
            HC_Open_Segment_By_Key(_key);
            Sphere sphere;
            try
            {
                sphere = Geometry.InsertSphere(center, radius);
            }
            finally
            {
                HC_Close_Segment();
            }
            return sphere;
        }

        /// <summary>
        /// Inserts a <see cref="Sphere"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Sphere"/> inserted.</returns>
        public Sphere InsertSphere()
        {
            HC_Open_Segment_By_Key(_key);
            Sphere sphere;
            try
            {
                sphere = Geometry.InsertSphere();
            }
            finally
            {
                HC_Close_Segment();
            }
            return sphere;
        }

        /// <summary>
        /// Inserts a <see cref="StringCursor"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="StringCursor" /> inserted.</returns>
        public StringCursor InsertStringCursor()
        {
            HC_Open_Segment_By_Key(_key);
            StringCursor strCursor;
            try
            {
                strCursor = Geometry.InsertStringCursor();
            }
            finally
            {
                HC_Close_Segment();
            }
            return strCursor;
        }

        /// <summary>
        /// Inserts a <see cref="Text"/> into this segment.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="text">The text.</param>
        /// <returns>The <see cref="Text"/> inserted.</returns>
        public Text InsertText(Point3 p, string text)
        {
            HC_Open_Segment_By_Key(_key);
            Text txt;
            try
            {
                txt = Geometry.InsertText(p, text);
            }
            finally
            {
                HC_Close_Segment();
            }
            return txt;
        }

        /// <summary>
        /// Inserts a <see cref="Text"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="Text"/> inserted.</returns>
        public Text InsertText()
        {
            HC_Open_Segment_By_Key(_key);
            Text txt;
            try
            {
                txt = Geometry.InsertText();
            }
            finally
            {
                HC_Close_Segment();
            }
            return txt;
        }

        /// <summary>
        /// Inserts the specified <see cref="Geometry"/> object into this segment.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// The <see cref="Geometry"/> subclass that is specified in parameter type.
        /// </returns>
        public Geometry InsertGeometry(string type)
        {
            HC_Open_Segment_By_Key(_key);
            Geometry geometry;
            try
            {
                geometry = Geometry.Insert(type);
            }
            finally
            {
                HC_Close_Segment();
            }
            return geometry;
        }

        /// <summary>
        /// Inserts a <see cref="DistantLight"/> into this segment.
        /// </summary>
        /// <param name="v">v.</param>
        /// <returns>The <see cref="DistantLight"/> inserted.</returns>
        public DistantLight InsertDistantLight(Vector3 v)
        {
            HC_Open_Segment_By_Key(_key);
            DistantLight light;
            try
            {
                light = Geometry.InsertDistantLight(v);
            }
            finally
            {
                HC_Close_Segment();
            }
            return light;
        }

        /// <summary>
        /// Inserts a <see cref="DistantLight"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="DistantLight"/> inserted.</returns>
        public DistantLight InsertDistantLight()
        {
            HC_Open_Segment_By_Key(_key);
            DistantLight light;
            try
            {
                light = Geometry.InsertDistantLight();
            }
            finally
            {
                HC_Close_Segment();
            }
            return light;
        }

        /// <summary>
        /// Inserts a <see cref="LocalLight"/> into this segment.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns>The <see cref="LocalLight"/> inserted.</returns>
        public LocalLight InsertLocalLight(Point3 p)
        {
            HC_Open_Segment_By_Key(_key);
            LocalLight light;
            try
            {
                light = Geometry.InsertLocalLight(p);
            }
            finally
            {
                HC_Close_Segment();
            }
            return light;
        }

        /// <summary>
        /// Inserts a <see cref="LocalLight"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="LocalLight"/> inserted.</returns>
        public LocalLight InsertLocalLight()
        {
            HC_Open_Segment_By_Key(_key);
            LocalLight light;
            try
            {
                light = Geometry.InsertLocalLight();
            }
            finally
            {
                HC_Close_Segment();
            }
            return light;
        }

        /// <summary>
        /// Inserts a <see cref="SpotLight"/> into this segment.
        /// </summary>
        /// <param name="pos">The pos.</param>
        /// <param name="target">The target.</param>
        /// <param name="options">The options.</param>
        /// <returns>The <see cref="SpotLight"/> inserted.</returns>
        public SpotLight InsertSpotLight(Point3 pos, Point3 target, String options)
        {
            HC_Open_Segment_By_Key(_key);
            SpotLight light;
            try
            {
                light = Geometry.InsertSpotLight(pos, target, options);
            }
            finally
            {
                HC_Close_Segment();
            }
            return light;
        }

        /// <summary>
        /// Inserts a <see cref="SpotLight"/> into this segment.
        /// </summary>
        /// <returns>The <see cref="SpotLight"/> inserted.</returns>
        public SpotLight InsertSpotLight()
        {
            HC_Open_Segment_By_Key(_key);
            SpotLight light;
            try
            {
                light = Geometry.InsertSpotLight();
            }
            finally
            {
                HC_Close_Segment();
            }
            return light;
        }

        /// <summary>
        /// Inserts a <see cref="Glyph" /> into this segment.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="data">The data.</param>
        /// <returns>The <see cref="Glyph"/> inserted.</returns>
        public Glyph InsertGlyph(String name, sbyte[] data)
        {
            // The glyph, line style, label and measure constructors receive this segment and do
            // their own insertion, without any open or close here.
            return new Glyph(this, name, data);
        }

        /// <summary>
        /// Inserts a <see cref="Glyph" /> into this segment.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The <see cref="Glyph"/> inserted.</returns>
        public Glyph InsertGlyph(sbyte[] data)
        {
            return new Glyph(this, data);
        }

        /// <summary>
        /// Inserts a <see cref="LineStyle" /> into this segment.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="style">The style.</param>
        /// <returns>The <see cref="LineStyle"/> inserted.</returns>
        public LineStyle InsertLineStyle(String name, String style)
        {
            return new LineStyle(this, name, style);
        }

        /// <summary>
        /// Inserts a <see cref="LineStyle" /> into this segment.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns>The <see cref="LineStyle"/> inserted.</returns>
        public LineStyle InsertLineStyle(String style)
        {
            return new LineStyle(this, style);
        }

        /// <summary>
        /// Inserts a <see cref="Label" /> into this segment.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="position">The position.</param>
        /// <param name="target">The target.</param>
        /// <param name="font">The font.</param>
        /// <param name="textColor">Color of the text.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="lineColor">Color of the line.</param>
        /// <param name="drawArrow">if set to <c>true</c> [draw arrow].</param>
        /// <param name="drawOnTop">if set to <c>true</c> [draw on top].</param>
        /// <returns>The <see cref="Label"/> inserted.</returns>
        public Label InsertLabel(String text, Point3 position, Point3 target, FlexFont font, FlexColor textColor, FlexColor backgroundColor, FlexColor lineColor, [MarshalAs(UnmanagedType.U1)] Boolean drawArrow, [MarshalAs(UnmanagedType.U1)] Boolean drawOnTop)
        {
            return new Label(this, text, position, target, font, textColor, backgroundColor, lineColor, drawArrow,
                drawOnTop);
        }

        /// <summary>
        /// Inserts a <see cref="Label" /> into this segment.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="position">The position.</param>
        /// <param name="target">The target.</param>
        /// <param name="font">The font.</param>
        /// <returns>The <see cref="Label"/> inserted.</returns>
        public Label InsertLabel(String text, Point3 position, Point3 target, FlexFont font)
        {
            return new Label(this, text, position, target, font);
        }

        /// <summary>
        /// Inserts a <see cref="Label" /> into this segment.
        /// </summary>
        /// <returns>The <see cref="Label"/> inserted.</returns>
        public Label InsertLabel()
        {
            // A label with invalid points, empty text and the default font gives a blank label to
            // fill in later.
            return new Label(this, string.Empty, Point3.Invalid, Point3.Invalid, FlexFont.Default);
        }

        /// <summary>
        /// Inserts a <see cref="Measure" /> into this segment.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="position">The position.</param>
        /// <param name="target">The target.</param>
        /// <param name="font">The font.</param>
        /// <param name="textColor">Color of the text.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="lineColor">Color of the line.</param>
        /// <param name="drawArrow">if set to <c>true</c> [draw arrow].</param>
        /// <param name="drawOnTop">if set to <c>true</c> [draw on top].</param>
        /// <returns>The <see cref="Measure"/> inserted.</returns>
        public Measure InsertMeasure(String text, Point3 position, Point3 target, FlexFont font, FlexColor textColor, FlexColor backgroundColor, FlexColor lineColor, [MarshalAs(UnmanagedType.U1)] Boolean drawArrow, [MarshalAs(UnmanagedType.U1)] Boolean drawOnTop)
        {
            return new Measure(this, text, position, target, font, textColor, backgroundColor, lineColor, drawArrow,
                drawOnTop);
        }

        /// <summary>
        /// Inserts a <see cref="Measure" /> into this segment.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="position">The position.</param>
        /// <param name="target">The target.</param>
        /// <param name="font">The font.</param>
        /// <returns>The <see cref="Measure"/> inserted.</returns>
        public Measure InsertMeasure(String text, Point3 position, Point3 target, FlexFont font)
        {
            return new Measure(this, text, position, target, font);
        }

        /// <summary>
        /// Inserts a <see cref="Measure" /> into this segment.
        /// </summary>
        /// <returns>The <see cref="Measure"/> inserted.</returns>
        public Measure InsertMeasure()
        {
            return new Measure(this, string.Empty, Point3.Invalid, Point3.Invalid, FlexFont.Default);
        }

        /// <summary>
        /// Inserts a <see cref="Texture" /> into this segment.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="options">The options.</param>
        /// <returns>The <see cref="Texture"/> inserted.</returns>
        public Texture InsertTexture(Image image, String options)
        {
            // The texture is bound to this segment by its key.
            return new Texture(_key, image, options);
        }

        /// <summary>
        /// Inserts a <see cref="Texture" /> into this segment.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>The <see cref="Texture"/> inserted.</returns>
        public Texture InsertTexture(Image image)
        {
            return new Texture(_key, image, String.Empty);
        }


        /// <summary>
        /// Inserts a <see cref="Include" /> that references another segment
        /// into this segment.
        /// </summary>
        /// <param name="seg">The referenced segment.</param>
        /// <returns>The <see cref="Include"/> inserted.</returns>
        public Include InsertInclude(Segment seg)
        {
            HC_Open_Segment_By_Key(_key);
            Include inc;
            try
            {
                // The include is inserted into this open segment and refers to seg by key, so
                // later renaming seg does not break it.
                inc = new Include(HC_Include_Segment_By_Key(seg.KeyId));
            }
            finally
            {
                HC_Close_Segment();
            }
            return inc;
        }

        /// <summary>
        /// Inserts a <see cref="Style" /> that references another segment into this segment.
        /// </summary>
        /// <param name="seg">The reference.</param>
        /// <returns>The <see cref="Style"/> inserted.</returns>
        public Style InsertStyle(Segment seg)
        {
            HC_Open_Segment_By_Key(_key);
            Style style;
            try
            {
                // The style is inserted into this open segment and refers to seg by key.
                style = new Style(HC_Style_Segment_By_Key(seg.KeyId));
            }
            finally
            {
                HC_Close_Segment();
            }
            return style;
        }

        /// <summary>
        /// Perform a recursive process on each segment starting from this segment.
        /// </summary>
        /// <param name="action">The action.</param>
        public void ForEach(Action<Segment> action)
        {
            // The null check only runs in debug builds; a null action in release throws when it is
            // first called.
            Debug.Assert(action != null);
            _ForEach(this, action);
        }

        /// <summary>
        /// <see cref="ForEach"/>.
        /// </summary>
        /// <param name="seg">The seg.</param>
        /// <param name="action">The action.</param>
        private static void _ForEach(Segment seg, Action<Segment> action)
        {
            // The walk is pre-order: a segment is visited before its children, and it goes depth
            // first. Very deep trees use a matching depth of call stack.
            action(seg);
            foreach (Segment child in seg.Children)
            {
                _ForEach(child, action);
            }
        }

        #region Nested type: _Camera

        /// <summary>
        /// This helper holds only a back reference to its segment; every setter works on the
        /// segment's path at the time of the call.
        /// </summary>
        public class _Camera
        {
            private Segment _seg;

            #region Public methods and constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="_Camera"/> class.
            /// </summary>
            /// <param name="seg">The seg.</param>
            public _Camera(Segment seg)
            {
                _seg = seg;
            }


            /// <summary>
            /// Gets or sets the camera position.
            /// </summary>
            /// <value>The position.</value>
            public Point3 Position
            {
                get
                {
                    float x, y, z;
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Camera_Position(path, out x, out y, out z);
                    return new Point3(x, y, z);
                }
                set
                {
                    // An invalid point removes the whole camera, not just its position. The same
                    // holds for every setter here.
                    if (value.IsValid())
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Camera_Position(path, value.x, value.y, value.z);
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Camera(path);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the camera target.
            /// </summary>
            /// <value>The target.</value>
            public Point3 Target
            {
                get
                {
                    float x, y, z;
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Camera_Target(path, out x, out y, out z);
                    return new Point3(x, y, z);
                }
                set
                {
                    if (value.IsValid())
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Camera_Target(path, value.x, value.y, value.z);
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Camera(path);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the up camera.
            /// </summary>
            /// <value>The up.</value>
            public Vector3 Up
            {
                get
                {
                    float x, y, z;
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Camera_Up_Vector(path, out x, out y, out z);
                    return new Vector3(x, y, z);
                }
                set
                {
                    if (value.IsValid())
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Camera_Up_Vector(path, value.x, value.y, value.z);
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Camera(path);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the width of the camera.
            /// </summary>
            /// <value>The width.</value>
            public Single Width
            {
                get
                {
                    float width, height;
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Camera_Field(path, out width, out height);
                    return width;
                }
                set
                {
                    // NaN removes the whole camera; any other value, including zero or infinity,
                    // is passed on.
                    if (!Single.IsNaN(value))
                    {
                        // The height keeps its current value, read back through Height.
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Camera_Field(path, value, Height);
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Camera(path);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the height of the camera.
            /// </summary>
            /// <value>The height.</value>
            public Single Height
            {
                get
                {
                    float width, height;
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Camera_Field(path, out width, out height);
                    return height;
                }
                set
                {
                    if (!Single.IsNaN(value))
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Camera_Field(path, Width, value);
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Camera(path);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the camera projection.
            /// </summary>
            /// <value>The projection.</value>
            public string Projection
            {
                get
                {
                    string projection;
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Camera_Projection(path, out projection);
                    return projection;
                }
                set
                {
                    // A null or empty projection removes the camera instead of setting it.
                    if (!String.IsNullOrEmpty(value))
                    {
                        using (StringPtr p = value)
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Camera_Projection(path, p);
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Camera(path);
                    }
                }
            }


            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                if (!IsValid())
                    return "Invalid";
                return string.Format("position=\"{0}\" target=\"{1}\" up=\"{2}\" width=\"{3}\" height=\"{4}\" projection=\"{5}\"",
                    Position, Target, Up, Width, Height, Projection);
            }


            /// <summary>
            /// Determines if the Position, Target, Up, Width, Height and Projection are valid.
            /// </summary>
            /// <returns>
            /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
            /// </returns>
            [return: MarshalAs(UnmanagedType.U1)]
            public Boolean IsValid()
            {
                // Every part must be valid; a single NaN size or an empty projection makes the
                // whole camera invalid.
                return
                    Position.IsValid() &&
                    Target.IsValid() &&
                    Up.IsValid() &&
                    !float.IsNaN(Width) &&
                    !float.IsNaN(Height) &&
                    !string.IsNullOrEmpty(Projection);
            }


            /// <summary>
            /// Deletes the camera.
            /// </summary>
            public void Delete()
            {
                using (StringPtr path = _seg.Path)
                    HC_QUnSet_Camera(path);
            }

            /// <summary>
            /// Moves the camera's projection plane.
            /// </summary>
            /// <param name="right">Dolly's Right Factor.</param>
            /// <param name="up">The Up Factor.</param>
            /// <param name="in">The In Factor.</param>
            /// <remarks>
            /// If the dolly factors are all 1.0, the eye point, the target point and the focal view
            /// distance will all change equally so that the field of view remains the same. If the 
            /// factors are all 0, nothing will change. If the factors are greater than 1.0, everything
            /// will get closer (because the view vector moves forward). If the factors are less 
            /// than 1.0, things will get farther away. If the factors are negative, things will move
            /// in the opposite direction. 
            /// </remarks>
            public void Dolly(double right, double up, double @in)
            {
                // Right, up and in are dolly factors along the camera axes, as the remarks above
                // explain.
                using (StringPtr path = _seg.Path)
                    HC_QDolly_Camera(path, right, up, @in);
            }

            /// <summary>
            /// Orbits the camera around the target.
            /// </summary>
            /// <param name="theta">The theta.</param>
            /// <param name="phi">The phi.</param>
            public void Orbit(double theta, double phi)
            {
                using (StringPtr path = _seg.Path)
                    HC_QOrbit_Camera(path, theta, phi);
            }

            /// <summary>
            /// Pans the camera around the eye.
            /// </summary>
            /// <param name="theta">The theta.</param>
            /// <param name="phi">The phi.</param>
            public void Pan(double theta, double phi)
            {
                using (StringPtr path = _seg.Path)
                    HC_QPan_Camera(path, theta, phi);
            }

            /// <summary>
            /// Apply appropriate trigonometry to rotate the camera up vector by the specified angle around the camera's viewing direction.
            /// </summary>
            /// <param name="theta">a value specified in units of degrees.</param>
            public void Roll(double theta)
            {
                // Theta is in degrees.
                using (StringPtr path = _seg.Path)
                    HC_QRoll_Camera(path, theta);
            }

            /// <summary>
            /// Zooms the specified zoom.
            /// </summary>
            /// <param name="zoom">The zoom factor.</param>
            public void Zoom(double zoom)
            {
                using (StringPtr path = _seg.Path)
                    HC_QZoom_Camera(path, zoom);
            }

            #endregion
        }

        #endregion

        #region Nested type: _Statistics

        /// <summary>
        /// Represents a wholesome amount of statistics about a <see cref="Segment" />.
        /// </summary>
        public partial class _Statistics : IDisposable
        {
            /// <summary>
            /// A Pointer To An Unmanaged <see cref="HModelInfo"/> structure.
            /// </summary>
            private unsafe HModelInfo* _mInfo;

            /// <summary>
            /// Releases the unmanaged model information.
            /// </summary>
            private void ReleaseModelInfo()
            {
                // Releasing is left to FreeModelInfo, which Dispose also calls, so it must be safe
                // to call more than once.
                FreeModelInfo();
            }

            #region Statistics Members

            /// <summary>
            /// Gets the circles.
            /// </summary>
            /// <value>The circles.</value>
            public unsafe int Circles
            {
                get
                {
                    // A null model info reads as zero for every count, so zero can mean either no
                    // items or no data.
                    return _mInfo == null ? 0 : _mInfo->circles;
                }
            }

            /// <summary>
            /// Gets the circular arcs.
            /// </summary>
            /// <value>The circular arcs.</value>
            public unsafe int CircularArcs
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->circular_arcs;
                }
            }

            /// <summary>
            /// Gets the circular chords.
            /// </summary>
            /// <value>The circular chords.</value>
            public unsafe int CircularChords
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->circular_chords;
                }
            }

            /// <summary>
            /// Gets the circular wedges.
            /// </summary>
            /// <value>The circular wedges.</value>
            public unsafe int CircularWedges
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->circular_wedges;
                }
            }

            /// <summary>
            /// Gets the cutting planes.
            /// </summary>
            /// <value>The cutting planes.</value>
            public unsafe int CuttingPlanes
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->cutting_planes;
                }
            }

            /// <summary>
            /// Gets the cylinders.
            /// </summary>
            /// <value>The cylinders.</value>
            public unsafe int Cylinders
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->cylinders;
                }
            }

            /// <summary>
            /// Gets the distant lights.
            /// </summary>
            /// <value>The distant lights.</value>
            public unsafe int DistantLights
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->distant_lights;
                }
            }

            /// <summary>
            /// Gets the ellipses.
            /// </summary>
            /// <value>The ellipses.</value>
            public unsafe int Ellipses
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->ellipses;
                }
            }

            /// <summary>
            /// Gets the elliptical arcs.
            /// </summary>
            /// <value>The elliptical arcs.</value>
            public unsafe int EllipticalArcs
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->elliptical_arcs;
                }
            }

            /// <summary>
            /// Gets the faces.
            /// </summary>
            /// <value>The faces.</value>
            public unsafe int Faces
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->faces;
                }
            }

            /// <summary>
            /// Gets the grids.
            /// </summary>
            /// <value>The grids.</value>
            public unsafe int Grids
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->grids;
                }
            }

            /// <summary>
            /// Gets the images.
            /// </summary>
            /// <value>The images.</value>
            public unsafe int Images
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->images;
                }
            }

            /// <summary>
            /// Gets the infinite lines.
            /// </summary>
            /// <value>The infinite lines.</value>
            public unsafe int InfiniteLines
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->infinite_lines;
                }
            }

            /// <summary>
            /// Gets the infinite rays.
            /// </summary>
            /// <value>The infinite rays.</value>
            public unsafe int InfiniteRays
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->infinite_rays;
                }
            }

            /// <summary>
            /// Gets the lines.
            /// </summary>
            /// <value>The lines.</value>
            public unsafe int Lines
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->lines;
                }
            }

            /// <summary>
            /// Gets the local lights.
            /// </summary>
            /// <value>The local lights.</value>
            public unsafe int LocalLights
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->local_lights;
                }
            }

            /// <summary>
            /// Gets the markers.
            /// </summary>
            /// <value>The markers.</value>
            public unsafe int Markers
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->markers;
                }
            }

            /// <summary>
            /// Gets the matrices.
            /// </summary>
            /// <value>The matrices.</value>
            public unsafe int Matrices
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->matrices;
                }
            }

            /// <summary>
            /// Gets the meshes.
            /// </summary>
            /// <value>The meshes.</value>
            public unsafe int Meshes
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->meshes;
                }
            }

            /// <summary>
            /// Gets the polycylinders.
            /// </summary>
            /// <value>The polycylinders.</value>
            public unsafe int Polycylinders
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->polycylinders;
                }
            }

            /// <summary>
            /// Gets the polygons.
            /// </summary>
            /// <value>The polygons.</value>
            public unsafe int Polygons
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->polygons;
                }
            }

            /// <summary>
            /// Gets the polylines.
            /// </summary>
            /// <value>The polylines.</value>
            public unsafe int Polylines
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->polylines;
                }
            }

            /// <summary>
            /// Gets the shells.
            /// </summary>
            /// <value>The shells.</value>
            public unsafe int Shells
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->shells;
                }
            }

            /// <summary>
            /// Gets the spheres.
            /// </summary>
            /// <value>The spheres.</value>
            public unsafe int Spheres
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->spheres;
                }
            }

            /// <summary>
            /// Gets the spot lights.
            /// </summary>
            /// <value>The spot lights.</value>
            public unsafe int SpotLights
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->spot_lights;
                }
            }

            /// <summary>
            /// Gets the string cursors.
            /// </summary>
            /// <value>The string cursors.</value>
            public unsafe int StringCursors
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->string_cursors;
                }
            }

            /// <summary>
            /// Gets the references.
            /// </summary>
            /// <value>The references.</value>
            public unsafe int References
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->references;
                }
            }

            /// <summary>
            /// Gets the texts.
            /// </summary>
            /// <value>The texts.</value>
            public unsafe int Texts
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->texts;
                }
            }

            /// <summary>
            /// Gets the unknown.
            /// </summary>
            /// <value>The unknown.</value>
            public unsafe int Unknown
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->unknown;
                }
            }

            /// <summary>
            /// Gets the statistics segments.
            /// </summary>
            /// <value>The statistics segments.</value>
            public unsafe int Segments
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->segments;
                }
            }

            /// <summary>
            /// Gets the triangles.
            /// </summary>
            /// <value>The triangles.</value>
            public unsafe int Triangles
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->triangles;
                }
            }

            /// <summary>
            /// Gets the tristrips.
            /// </summary>
            /// <value>The tristrips.</value>
            public unsafe int Tristrips
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->tristrips;
                }
            }

            /// <summary>
            /// Gets the vertices.
            /// </summary>
            /// <value>The vertices.</value>
            public unsafe int Vertices
            {
                get
                {
                    return _mInfo == null ? 0 : _mInfo->vertices;
                }
            }

            #endregion

            /// <summary>
            /// The attribute lets the freeing code catch corrupted state exceptions that the
            /// runtime would otherwise not deliver to managed code.
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                FreeModelInfo();
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                // This stops the finalizer from running a second time after the unmanaged info has
                // been freed.
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region Nested type: _Texture

        public partial class _Texture
        {
            private Segment _seg;

            #region Public methods and constructor

            public _Texture(Segment seg)
            {
                _seg = seg;
            }

            public Matrix4 Matrix
            {
                get
                {
                    var m = new float[16];
                    using (StringPtr path = _seg.Path)
                        HC_QShow_Texture_Matrix(path, m);
                    return HMatrix.FromArray(m);
                }
                set
                {
                    // An invalid matrix removes the texture matrix from the segment.
                    if (value.IsValid())
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QSet_Texture_Matrix(path, HMatrix.ToArray(value));
                    }
                    else
                    {
                        using (StringPtr path = _seg.Path)
                            HC_QUnSet_Texture_Matrix(path);
                    }
                }
            }


            public override string ToString()
            {
                return string.Format("matrix=\"{0}\", netmatrix=\"{1}\"", Matrix, NetMatrix);
            }

            /// <summary>
            /// Translates the object by the specified translation amount.
            /// </summary>
            /// <param name="t">The translation amount in Respective Coordinate Systems.</param>
            public void TranslateBy(Vector3 t)
            {
                Debug.Assert(t.IsValid());
                using (StringPtr path = _seg.Path)
                    HC_QTranslate_Texture(path, t.x, t.y, t.z);
            }

            /// <summary>
            /// Rotates the specified r.
            /// </summary>
            /// <param name="r">The r.</param>
            public void RotateBy(Vector3 r)
            {
                Debug.Assert(r.IsValid());
                using (StringPtr path = _seg.Path)
                    HC_QRotate_Texture(path, r.x, r.y, r.z);
            }

            /// <summary>
            /// Scales the specified s.
            /// </summary>
            /// <param name="s">The s.</param>
            public void ScaleBy(Vector3 s)
            {
                Debug.Assert(s.IsValid());
                using (StringPtr path = _seg.Path)
                    HC_QScale_Texture(path, s.x, s.y, s.z);
            }

            /// <summary>
            /// Transforms by.
            /// </summary>
            /// <param name="m">The m.</param>
            public void TransformBy(Matrix4 m)
            {
                // The matrix is appended to the current texture matrix, not put in its place.
                Debug.Assert(m.IsValid());
                using (StringPtr path = _seg.Path)
                    HC_QAppend_Texture_Matrix(path, HMatrix.ToArray(m));
            }
            #endregion
        }

        #endregion
    }
}

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;
using System;
using System.Linq;

namespace QUADATO.Harness.Hoops
{
    /// <summary>
    /// Implementation of NodeHandler for HOOPS
    /// </summary>
    public class NodeHandlerImpl
    {
        /**
         * Open existing segment by its key
         * @param key valid HOOPS key to an existing segment
         * @return none
         */
        public void Open(long key)
        {
            // HOOPS keeps a stack of open segments, so every call here must be matched by one
            // Close, or later geometry and attributes land in the wrong segment.
            Module1.HC_Open_Segment_By_Key(key);
        }

        /**
         * Open existing segment with automatic close behaviour
         * @param key valid HOOPS segment key
         * @return disposable object (call Dispose() to close)
         */
        public SegmentOpenerDisposable OpenD(long key)
        {
            // The returned object closes the segment when disposed, so wrap it in a using block to
            // keep opens and closes paired even when an exception is thrown.
            return new SegmentOpenerDisposable(key);
        }

        /**
         * Close last opened segment
         * @return none
         */
        public void Close()
        {
            // Closes whichever segment is on top of the open stack, not a particular key, so calls
            // must mirror the order of the opens.
            Module1.HC_Close_Segment();
        }

        /**
         * Find or create a segment in a given parent
         * @param parentKey Parent segment key
         * @param id ID of the segment (HOOPS doesn't have alphanumeric keys so we need to fake it)
         * @return key of the segment
         */
        public unsafe long Create(long parentKey, String id)
        {
            // The parent is opened only for the create call and closed again before returning,
            // leaving the open stack as the caller had it.
            Module1.HC_Open_Segment_By_Key(parentKey);
            using (var idNative = new StringPtr(id))
            {
                // HOOPS returns the key of an existing child with this name, so calling twice with
                // the same id yields the same segment rather than a duplicate.
                var result = Module1.HC_Create_Segment(idNative.ToCharPointer());
                // The close comes before the return so the parent never stays open; if the create
                // call throws, the parent is left open.
                Module1.HC_Close_Segment();
                return result;
            }
        }

        /**
         * Find or create a segment in a currently open segment
         * @param id ID of the segment (HOOPS doesn't have alphanumeric keys so we need to fake it)
         * @return key of the segment
         */
        public unsafe long CreateInOpenSegment(String id)
        {
            // Unlike Create, this neither opens nor closes anything, so a segment must already be
            // open and it remains the one that is open afterwards.
            using (var idNative = new StringPtr(id))
            {
                return Module1.HC_Create_Segment(idNative.ToCharPointer());
            }
        }

        /**
         * Set the viewing transformation to be applied to any following geometry
         * in this segment and any sub-segments
         * @param pos translation vector (prior to applying rotation)
         * @param rot rotation in 3 axes (applied around the segment's origin)
         * @param scale multipliers on axes (prior to translation)
         * @return none
         */
        public void SetTransform(Vector3 pos, Vector3 rot, Vector3 scale)
        {
            // The existing matrix is cleared first because each following call multiplies onto the
            // current matrix; without it repeated calls would accumulate.
            Module1.HC_UnSet_Modelling_Matrix();
            // Order matters: scale, then rotate about Z, Y and X in that sequence, then translate,
            // so the translation is not itself scaled or rotated.
            Module1.HC_Scale_Object(scale.x, scale.y, scale.z);
            Module1.HC_Rotate_Object(0.0, 0.0, rot.z);
            Module1.HC_Rotate_Object(0.0, rot.y, 0.0);
            Module1.HC_Rotate_Object(rot.x, 0.0, 0.0);
            Module1.HC_Translate_Object(pos.x, pos.y, pos.z);
        }

        /**
         * Set the viewing transformation to be applied to any following geometry
         * in this segment and any sub-segments
         * @param matrix transformation matrix as a 4x4 array
         * @return none
         */
        public unsafe void SetTransform(Matrix4 matrix)
        {
            // HMatrix.ToArray converts to the flat array layout HOOPS expects; this replaces the
            // current matrix rather than combining with it.
            Module1.HC_Set_Modelling_Matrix(HMatrix.ToArray(matrix));
        }

        /**
         * Set the style of a segment to that of the provided style segment
         * provided. Objects subsequently created in this segment will use
         * the new style (where not overridden).
         * @param styleKey Key of the style segment to use
         * @return key of the style reference
         */
        public long SetStyle(long styleKey)
        {
            // Applies to the currently open segment, which must be opened by the caller.
            return Module1.HC_Style_Segment_By_Key(styleKey);
        }

        /**
         * Reference a geometry by key from any other segment
         * @param geometry Key of the existing geometry
         * @param target_segment Where to make the reference
         * @return key of the reference
         */
        public long ReferenceGeometry(long geometry, long target_segment)
        {
            // Argument order to the native call is target segment first, then geometry, the
            // reverse of this method's parameters.
            return Module1.HC_Reference_Geometry_Key_By_Ke(target_segment, geometry);
        }

        /**
         * Set the hoops color in the currently open style.
         * New geometries created after calling this function will use the color specified.
         * @param color The HOOPS color (including any RGB(), HSV(), etc.)
         * @return none
         */
        public unsafe void SetColor(String color)
        {
            // Null removes the local color so the segment inherits it from its parent or style
            // again.
            if (color != null)
            {
                using (StringPtr native = new StringPtr(color))
                {
                    Module1.HC_Set_Color(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Color();
            }
        }

        /**
         * Set the visibility options for any geometry created in this segment
         * @param visibility The visibility options
         * @return none
         */
        public unsafe void SetVisibility(String visibility)
        {
            // Null removes the local setting so visibility is inherited again.
            if (visibility != null)
            {
                using (StringPtr native = new StringPtr(visibility))
                {
                    Module1.HC_Set_Visibility(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Visibility();
            }
        }

        /**
         * Set the rendering options for any geometry created in this segment
         * @param opts Rendering Options (null or empty string resets to default)
         * @return none
         */
        public unsafe void SetRenderingOptions(String opts)
        {
            // Unlike the other setters, an empty string also resets here, since an empty options
            // string is treated the same as null.
            if (!String.IsNullOrEmpty(opts))
            {
                using (StringPtr native = new StringPtr(opts))
                {
                    Module1.HC_Set_Rendering_Options(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Rendering_Options();
            }
        }

        /**
         * Set heuristics which are sent to the renderer (like OpenGL)
         * @param heur Heuristics (null resets to default)
         * @return none
         */
        public unsafe void SetHeuristics(String heur)
        {
            // Null removes local heuristics so the inherited ones apply.
            if (heur != null)
            {
                using (StringPtr native = new StringPtr(heur))
                {
                    Module1.HC_Set_Heuristics(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Heuristics();
            }
        }

        /**
         * Set the font
         * @param font The font to use
         * @return none
         */
        public unsafe void SetFont(String font)
        {
            // Null removes the local font so the inherited one applies.
            if (font != null)
            {
                using (StringPtr native = new StringPtr(font))
                {
                    Module1.HC_Set_Text_Font(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Text_Font();
            }
        }

        /**
         * Set the text alignment
         * @param alignment The alignment to use
         * @return none
         */
        public unsafe void SetTextAlignment(String alignment)
        {
            // There is no null branch here, so null is passed straight to StringPtr and no reset
            // is possible through this method.
            using (StringPtr native = new StringPtr(alignment))
            {
                Module1.HC_Set_Text_Alignment(native.ToCharPointer());
            }
        }

        /**
         * Set the line weight
         * @param weight The line weight to use
         * @return none
         */
        public unsafe void SetLineWeight(String weight)
        {
            // A string weight allows units in the value; null removes the local weight.
            if (weight != null)
            {
                using (StringPtr native = new StringPtr(weight))
                {
                    Module1.HC_Set_Variable_Line_Weight(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Line_Weight();
            }
        }

        /**
         * Set the line pattern
         * @param pattern The line pattern to use
         * @return none
         */
        public unsafe void SetLinePattern(String pattern)
        {
            // Null removes the local pattern so the inherited one applies.
            if (pattern != null)
            {
                using (StringPtr native = new StringPtr(pattern))
                {
                    Module1.HC_Set_Line_Pattern(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Line_Pattern();
            }
        }

        /**
         * Set the edge weight
         * @param weight The edge weight to use
         * @return none
         */
        public unsafe void SetEdgeWeight(String weight)
        {
            // A string weight allows units in the value; null removes the local edge weight.
            if (weight != null)
            {
                using (StringPtr native = new StringPtr(weight))
                {
                    Module1.HC_Set_Variable_Edge_Weight(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Edge_Weight();
            }
        }

        /**
         * Set the edge pattern
         * @param pattern The edge pattern to use
         * @return none
         */
        public unsafe void SetEdgePattern(String pattern)
        {
            // Null removes the local edge pattern.
            if (pattern != null)
            {
                using (StringPtr native = new StringPtr(pattern))
                {
                    Module1.HC_Set_Edge_Pattern(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Edge_Pattern();
            }
        }

        /**
         * Set the face pattern
         * @param pattern The face pattern to use
         * @return none
         */
        public unsafe void SetFacePattern(String pattern)
        {
            // Null removes the local face pattern.
            if (pattern != null)
            {
                using (StringPtr native = new StringPtr(pattern))
                {
                    Module1.HC_Set_Face_Pattern(native.ToCharPointer());
                }
            }
            else
            {
                Module1.HC_UnSet_Face_Pattern();
            }
        }

        /**
         * Delete a segment and all of its children
         * @param key Key of the segment to delete
         * @return none
         */
        public void Delete(long key)
        {
            // Deleting a segment removes its subsegments too, so any keys held for those children
            // become invalid.
            Module1.HC_Delete_By_Key(key);
        }


        /**
         * Undefine texture
         * @param name Name of texture
         * @return none
         */
        public unsafe void UnDefineTexture(String name)
        {
            // Texture names are global to HOOPS, so this affects every segment using the name.
            using (StringPtr native = new StringPtr(name))
            {
                Module1.HC_UnDefine_Texture(native.ToCharPointer());
            }
        }

        /**
         * Move a segment and all of its children
         * @param what What to move
         * @param segmentTo Where to move to
         * @return none
         */
        public void Move(long what, long segmentTo)
        {
            // The moved item keeps its key but now inherits attributes from its new parent.
            Module1.HC_Move_Key_By_Key(what, segmentTo);
        }

        /**
         * Create a style in the styleLib segment.
         * @param id The name to give the style (only used in HOOPS)
         * @param color The color to set it to
         * @param visibility How the object will be treated (like ALWAYS_DRAW)
         * @param rendOpts The renderer options (eg. OpenGL-specific)
         * @return the key to the style
         */
        public unsafe long CreateStyle(long styleLibKey, string id, string color, string visibility, string rendOpts)
        {
            // Two segments are opened here, the style library and then the style itself, and both
            // are closed at the end in reverse order.
            Module1.HC_Open_Segment_By_Key(styleLibKey);
            using (var idNative = new StringPtr(id))
            {
                // Create a segment for the style
                var result = Module1.HC_Open_Segment(idNative.ToCharPointer());

                // Apply the attributes provided as arguments
                if (color != null) { SetColor(color); } else { Module1.HC_UnSet_Color(); }
                // Null resets here, so a style never keeps stale attributes from an earlier call
                // with the same id.
                if (visibility != null) { SetVisibility(visibility); } else { Module1.HC_UnSet_Visibility(); }
                // An empty rendOpts reaches SetRenderingOptions, which also resets, so null and
                // empty behave the same.
                if (rendOpts != null) { SetRenderingOptions(rendOpts); } else { Module1.HC_UnSet_Rendering_Options(); }

                // Exit the segments
                Module1.HC_Close_Segment();
                // This second close pops the style library opened at the start of the method.
                Module1.HC_Close_Segment();
                // HC_Open_Segment finds or creates, so an existing style id returns its old key
                // with its attributes overwritten.
                return result;
            }
        }

        /**
         * Private helper method to sets the viewing attributes for a style.
         * @param color The desired color
         * @param visibility The desired visibility option (such as ALWAYS_DRAW)
         * @return none
         */
        private void StyleSegment(String color, String visibility)
        {
            if (color != null) { SetColor(color); } else { Module1.HC_UnSet_Color() ; }
            if (visibility != null ) { SetVisibility(visibility); } else { Module1.HC_UnSet_Visibility(); }
        }
    }
}

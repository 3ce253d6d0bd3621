/*
 * Gets and sets a text geometry's string through the engine by its key. The getter fetches the
 * position and text and keeps only the text. The setter passes the string through a StringPtr that
 * is disposed right after the edit. Null becomes an empty string in both directions.
 */
using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    public partial class Text
    {
        #region Properties

        /// <summary>
        /// The text string; null is stored as an empty string.
        /// </summary>
        public String TextField
        {
            get
            {
                Single x, y, z;
                String text;
                Module1.HC_Show_Text(_key, out x, out y, out z, out text);
                return text ?? String.Empty;
            }
            set
            {
                using (StringPtr s = new StringPtr(value ?? String.Empty))
                    Module1.HC_Edit_Text(_key, s.ToCharPointer());
            }
        }

        #endregion Properties
    }
}

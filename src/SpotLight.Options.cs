/*
 * Reads a spot light's option string by asking the engine for the whole light by its key, keeping
 * only the options and turning null into an empty string.
 */
using System;

using QUADATO.Harness.Interop;
using QUADATO.Harness.MathLib;


namespace QUADATO.Harness.Hoops
{
    public partial class SpotLight
    {
        #region Properties

        /// <summary>
        /// The light's option string; empty when it has none.
        /// </summary>
        public String Options
        {
            get
            {
                Single[] position, target;
                String options;
                Module1.HC_Show_Spot_Light(_key, out position, out target, out options);
                return options ?? String.Empty;
            }
        }

        #endregion Properties
    }
}

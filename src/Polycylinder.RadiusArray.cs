using System;

using QUADATO.Harness.Interop;


namespace QUADATO.Harness.Hoops
{
    public partial class Polycylinder
    {
        #region Properties

        /// <summary>
        /// One radius, or one per point. Null or empty keeps the radii, since a polycylinder
        /// cannot have none.
        /// </summary>
        public unsafe Single[] RadiusArray
        {
            get
            {
                Single[] points, radii;
                String capping;
                Module1.HC_Show_PolyCylinder(_key, out points, out radii, out capping);
                return radii ?? new Single[0];
            }
            set
            {
                if (value == null || value.Length == 0)
                    return;
                // Zero points leave the points as they are; the null capping leaves the capping.
                using (StringPtr s = new StringPtr(null))
                {
                    fixed (Single* p = value)
                        Module1.HC_Edit_PolyCylinder(_key, 0, 0, value.Length, (nint)p, s.ToCharPointer());
                }
            }
        }

        #endregion Properties
    }
}

namespace QUADATO.Harness.Hoops
{
    using System;
    using System.Runtime.InteropServices;
    using global::QUADATO.Harness.Interop;

    public partial class Segment
    {
        /// <summary>
        /// Counts of what a segment and its subtree hold, kept in unmanaged memory.
        /// </summary>
        public partial class _Statistics
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="_Statistics"/> class: counts the
            /// contents of the segment and everything below it.
            /// </summary>
            /// <param name="seg">The segment.</param>
            public unsafe _Statistics(Segment seg)
            {
                _mInfo = (HModelInfo*)Marshal.AllocHGlobal(sizeof(HModelInfo));
                *_mInfo = default(HModelInfo);
                try
                {
                    using (StringPtr path = seg.Path)
                        HC_Compute_Model_Info(path, _mInfo);
                }
                catch
                {
                    FreeModelInfo();
                    throw;
                }
            }

            /// <summary>
            /// Frees the unmanaged counts once with the object, if Dispose was not called.
            /// </summary>
            ~_Statistics()
            {
                FreeModelInfo();
            }

            /// <summary>
            /// Frees the unmanaged counts; later calls do nothing, and every count reads 0.
            /// </summary>
            private unsafe void FreeModelInfo()
            {
                if (_mInfo != null)
                {
                    Marshal.FreeHGlobal((IntPtr)_mInfo);
                    _mInfo = null;
                }
            }
        }
    }
}

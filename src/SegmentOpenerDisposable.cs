/*
 * Keeps a native segment open for the lifetime of a using block. The constructor opens the segment
 * by path or by key, and Dispose closes it once. Code in between works inside that open segment.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
#pragma warning disable CA1063
    public class SegmentOpenerDisposable : IDisposable
    {
        /// <summary>
        /// Creates segment path from string.
        /// </summary>
        /// <param name="segment">Segment path.</param>
        unsafe public SegmentOpenerDisposable(string segment)
        {
            using (StringPtr p = new StringPtr(segment))
            {
                Native.HC_Open_Segment(p.ToCharPointer());
            }
        }
        /// <summary>
        /// Guards the close so that a second Dispose does not call HC_Close_Segment again.
        /// </summary>
        private bool m_isDisposed = false;

        /// <summary>
        /// Creates segment path from segment key.
        /// </summary>
        /// <param name="segmentKey">Segment key.</param>
        public SegmentOpenerDisposable(Int64 segmentKey)
        {
            Native.HC_Open_Segment_By_Key(segmentKey);
        }

        #region Disposing
        private void CloseSegment()
        {
            if (!m_isDisposed)
            {
                Native.HC_Close_Segment();
                m_isDisposed = true;
            }
        }

        /// <summary>
        /// Closes the segment only when disposing is true; there is no finalizer, so a leaked
        /// instance leaves the segment open.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                CloseSegment();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

#pragma warning restore CA1063

}

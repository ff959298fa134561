/*
 * Exposes a .NET Stream to COM callers through IStream. Read, Write, Seek, SetSize and Stat are
 * forwarded to the wrapped stream, and the other IStream members throw NotSupportedException. The
 * wrapper owns the inner stream and closes it in its finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using IComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace RenneBex
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    internal class StreamWrapper : IStream
    {
        private Stream m_InnerStream;

        public StreamWrapper(Stream inner)
        {
            this.m_InnerStream = inner;
        }

        /// <summary>
        /// The class has no Dispose method, so the wrapped stream is closed only when the wrapper
        /// is finalized.
        /// </summary>
        ~StreamWrapper()
        {
            if (m_InnerStream != null)
            {
                m_InnerStream.Close();
                m_InnerStream.Dispose();
                m_InnerStream = null;
            }
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }

        public void Commit(int grfCommitFlags)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Bytes always land at the start of pv, and the real count can be less than cb at the end
        /// of the stream. A zero pcbRead pointer means the caller does not want the count.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = 0;
            if (cb != 0)
                read = m_InnerStream.Read(pv, 0, cb);

            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast works because the COM seek origins 0, 1 and 2 match SeekOrigin Begin,
            // Current and End.
            long pos = m_InnerStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void SetSize(long libNewSize)
        {
            m_InnerStream.SetLength(libNewSize);
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            pstatstg.cbSize = m_InnerStream.Length;
            // The value 2 is STGTY_STREAM. Only the size and type are filled in.
            pstatstg.type = 2;

            pstatstg.grfMode = 0;
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            if (cb != 0)
                m_InnerStream.Write(pv, 0, cb);

            // Stream.Write either writes every byte or throws, so cb is reported as the count
            // written.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }
    }
}

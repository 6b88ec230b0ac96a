using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Obrotro.GroupPolicy.Utilities
{

    /// <summary>
    /// Exposes a .NET stream as a COM IStream.
    /// </summary>
    public class ComStream : IStream, IDisposable
    {
        private enum STGTY
        {
            STGTY_STREAM = 2
        }

        private enum STGM
        {
            STGM_READ = 0,
            STGM_READWRITE = 2
        }

        private readonly System.IO.Stream _stream;

        public ComStream(System.IO.Stream stream)
        {
            if(stream == null)
            {
                Log.Tracer.TraceError("Steam is null");
                throw new ArgumentNullException("stream");
            }
            _stream = stream;
        }

        /// <summary>
        /// The actual IStream::Read() method 
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            Log.Tracer.TraceEntry(string.Format("{0}", cb));
            // read into the buffer and report the number of bytes read
            int bytesRead = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, bytesRead);
            }
        }

        /// <summary>
        /// Moves the position of the stream and reports the new position.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            Log.Tracer.TraceEntry(string.Format("{0} {1}", dlibMove, dwOrigin));
            // Converting dwOrigin with a plain cast works because the COM STREAM_SEEK values 0, 1
            // and 2 match SeekOrigin Begin, Current and End.
            Marshal.WriteIntPtr(plibNewPosition, new IntPtr( _stream.Seek(dlibMove, (System.IO.SeekOrigin)dwOrigin)));
        }

        /// <summary>
        /// This method writes the stream to the external target
        /// </summary>
        public void CopyTo(IStream  pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            // Copies in chunks until cb bytes have been copied or the end of the stream is reached.
            ulong remaining = unchecked((ulong)cb);
            byte[] data = new byte[(int)Math.Min(remaining, 81920UL)];
            long totalRead = 0;
            long totalWritten = 0;
            IntPtr written = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                while (remaining > 0)
                {
                    int cbRead = _stream.Read(data, 0, (int)Math.Min(remaining, (ulong)data.Length));
                    if (cbRead == 0)
                    {
                        break;
                    }
                    Marshal.WriteInt32(written, 0);
                    pstm.Write(data, cbRead, written);
                    totalRead += cbRead;
                    totalWritten += (uint)Marshal.ReadInt32(written);
                    remaining -= (ulong)cbRead;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(written);
            }
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbRead, totalRead);
            }
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbWritten, totalWritten);
            }
            Log.Tracer.TraceExit(string.Format("{0}", cb));
        }

        /// <summary>
        /// Writes the buffer to the stream and reports the number of bytes written.
        /// </summary>
        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            long originalPosition = _stream.Position;
            _stream.Write(pv, 0, cb);

            // Reports the change in position, not cb. This needs a seekable stream that reports
            // Position.
            Marshal.WriteInt32(pcbWritten, (int)(_stream.Position - originalPosition));
            Log.Tracer.TraceExit(string.Format("{0}", cb));
        }

        /// <summary>
        /// Changes the length of the stream.
        /// </summary>
        public void SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
            Log.Tracer.TraceExit(string.Format("{0}", libNewSize));
        }

        /// <summary>
        /// Returns the stream object with basic attributes (size and read/write mode).
        /// </summary>
        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            Log.Tracer.TraceEntry(string.Format("{0} {1}", grfStatFlag, _stream.Length));
            // Only the type, the size and a read or read-write mode are filled in. The name and
            // timestamps are left at their defaults.
            pstatstg = new STATSTG
                           {
                               type = (int)STGTY.STGTY_STREAM,
                               cbSize = _stream.Length,
                               grfMode =
                                   (int)(_stream.CanWrite
                                             ? STGM.STGM_READWRITE
                                             : STGM.STGM_READ)
                           };
        }


        /// <summary>
        /// Not supported.
        /// </summary>
        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public void Commit(int grfCommitFlags)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public void Revert()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The wrapped stream is owned by this object and is closed with it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

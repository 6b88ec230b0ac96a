using System.IO;
using System.Reflection;

using JalvaRa.Diagnostics;

namespace JalvaRa.Utils {
    /// <summary>
    /// This FileStream class extends the normal FileStream by utilizing
    /// built-in filesystem locking features to deny write(s) to the file.  The lock
    /// is released when the stream is closed.  This does not release locks when using Mono
    /// as it only uses simulated locks provided by the Mono class library.
    /// </summary>
    public class LockingFileStream : FileStream {
        public LockingFileStream( string path, FileMode mode, FileAccess access, FileShare share )
            : base(path, mode, access, share) {

            _synchronize = new object();

            // unix does not implement shared read access so we must test for it explicitly
            if(share == FileShare.Read) {
                _streamLocked = false;
                return;
            }

            // lock it and let the stream know that it's locked 
            Lock( 0, Length );
            _streamLocked = true;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this stream is currently locked.
        /// </summary>
        public bool Locked { get { return _streamLocked; } }

        /// <summary>
        /// Unlocks the FileStream.
        /// </summary>
        public void Unlock() {
            lock( _synchronize ) {
                Unlock( 0, Length );
                _streamLocked = false;
            }
        }

        /// <summary>
        /// A FileStream instance that allows other processes to obtain read permission.
        /// </summary>
        /// <param name="filename">The filename to lock for read access.</param>
        /// <returns></returns>
        public static LockingFileStream GetFileStream(string filename) {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            LockingFileStream fstream = null;

            if(!CommonUtils.IsMono) {
                try {
                    // try to acquire a read-only lock
                    fstream = new LockingFileStream( filename, FileMode.Open, FileAccess.Read, FileShare.Read );
                    trace.Log( FunctionTraceLevel.Short, "Locked file allowing others to read only." );
                } catch( System.Exception ) {
                    // allow for read access (in case the file is huge) but use manual stream locking
                    fstream = new LockingFileStream( filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
                    trace.Log( FunctionTraceLevel.Short, "Locked file with stream lock." );
                }
            } else {
                // Mono does not implement shared read yet, always give enforced read-only lock
                fstream = new LockingFileStream( filename, FileMode.Open, FileAccess.Read, FileShare.Read );
                trace.Log( FunctionTraceLevel.Short, "Locked file allowing others to read only - Mono." );
            }

            trace.Exit( );

            return fstream;
        }

        private object _synchronize;

        private bool _streamLocked;
        private bool _disposed;

        public bool Disposed { get { return _disposed; } }

        protected override void Dispose( bool disposing ) {
            if( !_disposed ) {
                if(disposing) {
                    lock( _synchronize ) {
                        if(_streamLocked) {
                            Unlock( 0, Length );
                            _streamLocked = false;
                        }
                    }
                }

                _disposed = true;
            }
            base.Dispose( disposing );
        }
    }
}

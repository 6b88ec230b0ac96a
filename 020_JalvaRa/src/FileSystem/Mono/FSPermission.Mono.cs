using System;
using System.IO;
using Mono.Unix;
using Mono.Unix.Native;
using JalvaRa.Diagnostics;
using JalvaRa.Utils;

namespace JalvaRa.FileSystem.Mono
{
    /// <summary>
    /// Handles Mono Permissions Guarding
    /// </summary>
    public class PermissionGuard : IDisposable
    {
        /// <summary>
        /// Is this guard released automatically on dispose
        /// </summary>
        private bool _autoRelease;
        /// <summary>
        /// Is this guard disposed
        /// </summary>
        private bool _disposed;
        
        /// <summary>
        /// Instantiates a new instance of <see cref="PermissionGuard"/>
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="permissions"></param>
        /// <param name="autoRelease"></param>
        public PermissionGuard(string directory, Permissions permissions, bool autoRelease = true)
        {
            Directory = directory;
            _autoRelease = autoRelease;
            GuardPermissions = permissions;
            _disposed = false;
        }
        public string ObjId { get; set; }
        public Permissions GuardPermissions { get; }
        public string Directory { get; }

        public override string ToString()
        {
            return String.Format("Dir[{0}]:Permission[{1}]:Auto[{2}]", this.Directory, this.GuardPermissions, this._autoRelease);
        }
        /// <inheritdoc />
        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }
        /// <inheritdoc />
        ~PermissionGuard()
        {
            DoDispose();
        }
        protected virtual void DoDispose()
        {
            if (_disposed)
                return;

            // When autoRelease is false, disposing only marks the guard as disposed and leaves
            // release to other code.
            if (_autoRelease)
            {
                // The finalizer path also reaches this call, so an undisposed guard is released
                // whenever the garbage collector finalizes it.
                PermissionManager.Instance.ReleaseGuard(this);
            }

            _disposed = true;
        }
    }
}

/*
 * Opens a per-session memory-mapped region created elsewhere and moves one
 * GfxStatusIndicatorForm.ScreenShareData structure in or out of it as raw bytes at offset 0.
 * InitializeSharedMemory must succeed first, because it opens both the screen-share mutex and the
 * view accessor. Writes hold that mutex, reads do not. Failures in both directions are traced, not
 * thrown, so callers cannot tell whether data moved.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using CdfModules = GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    public class ScreenSharedMemory
    {
        private string _screenShareMapMem;
        private MemoryMappedFile _mem;
        private MemoryMappedViewAccessor _accessor;
        private ScreenShareMutex _ssMutex;
        
        public ScreenSharedMemory()
        {
            _ssMutex = new ScreenShareMutex();
        }

        public bool InitializeSharedMemory()
        {
            CdfModules.GfxStatusIndicatorTracer.Cdf.TraceEntryExit("InitializeSharedMemory: Entry");
            bool state = false;
            try
            {
                // The mutex is opened before the memory. Without it the memory is never opened and
                // the method returns false.
                if (_ssMutex.InitializeScreenShareMutex())
                {
                    _screenShareMapMem = string.Format("Local\\CTX_SCREEN_SHARE_MEM_{0}", Program.sessionID);
                    // OpenExisting throws if the owning process has not created the mapping, and
                    // the catch below turns that into false.
                    _mem = MemoryMappedFile.OpenExisting(_screenShareMapMem);
                    _accessor = _mem.CreateViewAccessor();
                    state = true;
                }
            }
            catch(Exception exception)
            {
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("InitializeSharedMemory::Failed to initialize shared memory - {0}", exception.Message);
                state = false;
            }
            CdfModules.GfxStatusIndicatorTracer.Cdf.TraceEntryExit("InitializeSharedMemory: Exit");
            return state;
        }

        /// <summary>
        /// If the view cannot be read or anything throws, screenShareMem keeps its value, so
        /// callers get their old data with no error returned.
        /// </summary>
        public void ReadFromSharedMemory(ref GfxStatusIndicatorForm.ScreenShareData screenShareMem)
        {
            CdfModules.GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ReadFromSharedMemory: Entry");
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The byte count is the marshaled size, which can differ from the managed one.
                // Bytes are copied through an unmanaged buffer because PtrToStructure needs a
                // pointer.
                int size = Marshal.SizeOf(typeof(GfxStatusIndicatorForm.ScreenShareData));
                byte[] arr = new byte[size];
                ptr = Marshal.AllocHGlobal(size);

                if (_accessor.CanRead)
                {
                    _accessor.ReadArray(0, arr, 0, arr.Length);
                    Marshal.Copy(arr, 0, ptr, size);
                    screenShareMem = (GfxStatusIndicatorForm.ScreenShareData)Marshal.PtrToStructure(ptr, typeof(GfxStatusIndicatorForm.ScreenShareData));
                }
            }
            catch (Exception exception)
            {
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("ReadFromSharedMemory::Failed to read shared memory - {0}", exception.Message);
            }
            finally
            {
                // FreeHGlobal on IntPtr.Zero does nothing, so this holds even when the allocation
                // never ran.
                Marshal.FreeHGlobal(ptr);
                ptr = IntPtr.Zero;
            }
            CdfModules.GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ReadFromSharedMemory: Exit");
        }

        /// <summary>
        /// If the lock is not obtained, the method returns without writing or tracing anything.
        /// </summary>
        public void WriteToSharedMemory(ref GfxStatusIndicatorForm.ScreenShareData screenShareMem)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int size = Marshal.SizeOf(typeof(GfxStatusIndicatorForm.ScreenShareData));
                byte[] arr = new byte[size];
                ptr = Marshal.AllocHGlobal(size);
                if (_ssMutex.ScreenShareLock())
                {
                    try
                    {
                        if (_accessor.CanWrite)
                        {
                            // false because the buffer is freshly allocated and holds no earlier
                            // structure whose fields would need freeing.
                            Marshal.StructureToPtr(screenShareMem, ptr, false);
                            Marshal.Copy(ptr, arr, 0, size);
                            _accessor.WriteArray(0, arr, 0, arr.Length);
                        }
                    }
                    finally
                    {
                        // Release sits in finally, so an exception while writing cannot leave the
                        // mutex held for the other process.
                        _ssMutex.ScreenShareUnlock();
                    }
                }
            }
            catch (Exception exception)
            {
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("ScreenShareControlEvent::Failed to write to shared memory - {0}", exception.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
                ptr = IntPtr.Zero;
            }
        }
    }
}

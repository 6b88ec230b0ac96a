/*
 * Wraps a per-session named mutex that another process must already have created, since this class
 * only opens it and never creates one. ScreenShareLock blocks until it owns the mutex and reports
 * success, and ScreenShareUnlock releases it.
 */
using System;
using System.Threading;
using CdfModules = GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    public class ScreenShareMutex
    {
        private string _screenShareMutex;
        private Mutex _mss;

        public bool InitializeScreenShareMutex()
        {
            CdfModules.GfxStatusIndicatorTracer.Cdf.TraceEntryExit("InitializeScreenShareMutex: Entry");

            bool state = false;
            // Open the existing Mutex synchronization object for this session
            _screenShareMutex = string.Format("Local\\CTX_SCREEN_SHARE_MUTEX_{0}", Program.sessionID);

            try
            {
                // OpenExisting throws when no such mutex exists. The method then returns false and
                // _mss stays null, so every later ScreenShareLock returns false.
                _mss = Mutex.OpenExisting(_screenShareMutex);
                state = true;
            }
            catch (Exception exception)
            {
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("Mutex open Exception", exception.ToString());
            }

            CdfModules.GfxStatusIndicatorTracer.Cdf.TraceEntryExit("InitializeScreenShareMutex: Exit");
            return state;
        }

        public bool ScreenShareLock()
        {
            bool state = false;
            if (_mss != null)
            {
                try
                {
                    // Waits with no timeout, so a holder that never releases blocks this caller.
                    if (_mss.WaitOne())
                    {
                        state = true;
                    }
                }
                catch (AbandonedMutexException exception)
                {
                    // The mutex is still acquired by this thread when it was abandoned.
                    CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("Mutex waitone Exception", exception.ToString());
                    state = true;
                }
                catch (Exception exception)
                {
                    CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("Mutex waitone Exception", exception.ToString());
                }
            }
            return state;
        }

        /// <summary>
        /// May follow only a successful ScreenShareLock on the same thread, because ReleaseMutex
        /// throws when the caller does not own the mutex.
        /// </summary>
        public void ScreenShareUnlock()
        {
            _mss.ReleaseMutex();
        }
    }
}

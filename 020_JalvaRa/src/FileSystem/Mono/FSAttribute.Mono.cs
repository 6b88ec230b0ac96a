/*
 * Reads and sets a file's creation and last-write times through native SfGet/SfSet calls that work
 * in whole Unix seconds, while callers pass and receive DateTime ticks. The constructor caches the
 * epoch's tick count and the ticks per second. Each public method converts between the two units
 * with one of the two private helpers, just before or just after its native call.
 */
using System;
using System.Runtime.InteropServices;
using Mono.Unix;
using JalvaRa.Diagnostics;
using JalvaRa.Utils;

namespace JalvaRa.FileSystem.Mono
{
    public class AttributeManager : IAttributeManager
    {
        private DateTime unixEpoch;
        private long unixEpochInTicks;
        private long ticksPerSecond;

        [DllImport("libSFFileMonitor.I", EntryPoint = "SfGetCreationTimeUtc")]
        internal static extern SyncEngine.SfResult SfGetCreationTimeUtc(
            [In] string path,
            [In, Out] ref long creationTimeUtc
        );

        [DllImport("libSFFileMonitor.I", EntryPoint = "SfSetCreationTimeUtc")]
        internal static extern SyncEngine.SfResult SfSetCreationTimeUtc(
            [In] string path,
            [In] long creationTimeUtc
        );


        [DllImport("libSFFileMonitor.I", EntryPoint = "SfGetLastWriteTimeUtc")]
        internal static extern SyncEngine.SfResult SfGetLastWriteTimeUtc(
            [In] string path,
            [In, Out] ref long lastWriteTimeUtc
        );


        [DllImport("libSFFileMonitor.I", EntryPoint = "SfSetLastWriteTimeUtc")]
        internal static extern SyncEngine.SfResult SfSetLastWriteTimeUtc(
            [In] string path,
            [In] long lastWriteTimeUtc
        );


        public AttributeManager()
        {
            unixEpoch = new DateTime(1970,1,1);
            unixEpochInTicks = unixEpoch.Ticks;
            ticksPerSecond = System.TimeSpan.TicksPerSecond;
        }

        private long Ticks_To_UnixSeconds( long ticks )
        {
            // Integer division truncates toward zero and drops sub-second ticks: epoch ticks plus
            // 15,000,000 (1.5 s) gives 1, which converts back to epoch plus 10,000,000, so a get
            // after a set can differ by under a second.
            return (ticks - unixEpochInTicks) / ticksPerSecond;
        }

        private long UnixSeconds_To_Ticks( long sec )
        {
            return ticksPerSecond * sec + unixEpochInTicks;
        }

        public void SetCreationTimeUtc(string path, long creationTimeUtc)
        {
            SfSetCreationTimeUtc(path, Ticks_To_UnixSeconds(creationTimeUtc));
        }


        public void SetLastWriteTimeUtc(string path, long lastWriteTimeUtc)
        {
            SfSetLastWriteTimeUtc(path, Ticks_To_UnixSeconds(lastWriteTimeUtc));
        }


        public long GetCreationTimeUtc(string path)
        {
            // The SfResult is not inspected; seconds starts at 0, so a call that leaves it
            // unchanged yields the epoch's tick count.
            long seconds = 0;
            SfGetCreationTimeUtc(path, ref seconds);
            return UnixSeconds_To_Ticks( seconds );
        }


        public long GetLastWriteTimeUtc(string path)
        {
            long seconds = 0;
            SfGetLastWriteTimeUtc(path, ref seconds);
            return UnixSeconds_To_Ticks(seconds);
        }
    }
}

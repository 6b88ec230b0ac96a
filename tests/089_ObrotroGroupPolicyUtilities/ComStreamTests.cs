/*
 * Drives ComStream through its IStream-style methods, which report counts and positions through
 * unmanaged out-pointers rather than return values. Each test allocates eight bytes of native
 * memory for such a pointer, reads it back with Marshal, and frees it in finally so that a failing
 * assert does not leak it. Byte counts from Write and Read are read as 32-bit values, while Seek
 * positions and CopyTo totals are read as 64-bit.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Obrotro.GroupPolicy.Utilities;
using Xunit;

namespace Tests.ObrotroGroupPolicyUtilities
{
    public class ComStreamTests
    {
        [Fact]
        public void WritesSeeksAndReadsThroughIStream()
        {
            var count = Marshal.AllocHGlobal(8);
            try
            {
                using (var stream = new ComStream(new MemoryStream()))
                {
                    stream.Write(new byte[] { 1, 2, 3 }, 3, count);
                    Assert.Equal(3, Marshal.ReadInt32(count));
                    // Origin 0 seeks from the start of the stream, so position 1 lands on the
                    // second byte.
                    stream.Seek(1, 0, count);
                    Assert.Equal(1L, Marshal.ReadInt64(count));
                    var buffer = new byte[4];
                    // Only two bytes remain after position 1, so the four-byte buffer is filled up
                    // to index 1 and the rest stays zero.
                    stream.Read(buffer, 4, count);
                    Assert.Equal(2, Marshal.ReadInt32(count));
                    Assert.Equal(new byte[] { 2, 3, 0, 0 }, buffer);
                    stream.Stat(out var stat, 0);
                    Assert.Equal(3L, stat.cbSize);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(count);
            }
        }

        [Fact]
        public void CopyToWithTheMaximumLengthCopiesTheWholeStream()
        {
            var target = new MemoryStream();
            var read = Marshal.AllocHGlobal(8);
            try
            {
                using (var stream = new ComStream(new MemoryStream(new byte[] { 1, 2, 3 })))
                {
                    // long.MaxValue asks for the whole source, and IntPtr.Zero is passed for the
                    // written-count pointer, so only the read count is checked.
                    stream.CopyTo(new ComStream(target), long.MaxValue, read, IntPtr.Zero);
                }
                Assert.Equal(3L, Marshal.ReadInt64(read));
                Assert.Equal(new byte[] { 1, 2, 3 }, target.ToArray());
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
        }
    }
}

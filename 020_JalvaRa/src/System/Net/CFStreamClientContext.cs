/*
 * Sequential layout keeps these five pointer-sized fields in declared order, matching the
 * CoreFoundation stream client context layout.
 */
using System;
using System.Runtime.InteropServices;

namespace System.Net
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct CFStreamClientContext
    {
        public IntPtr Version;
        public IntPtr Info;
        public IntPtr Retain;
        public IntPtr Release;
        public IntPtr CopyDescription;
    }
}

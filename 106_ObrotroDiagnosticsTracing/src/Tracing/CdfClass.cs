using System;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// Class of a trace record. The values are bits, so a capture session or filter can hold a
    /// mask of several classes; MaxClass is the mask of every class.
    /// </summary>
    [Flags]
    public enum CdfClass
    {
        None = 0,
        Exception = 0x1,
        Assert = 0x2,
        Error = 0x4,
        Warning = 0x8,
        Information = 0x10,
        Verbose = 0x20,
        EventLog = 0x40,
        Debug = 0x80,
        System = 0x100,
        Perf = 0x200,
        Memory = 0x400,
        Entry = 0x800,
        Exit = 0x1000,
        MaxClass = 0x7FFFFFFF,
    }

    /// <summary>Trace levels as capture filters hold them; MaxLevel lets every level through.</summary>
    public static class CdfLevel
    {
        public const int MaxLevel = 255;
    }

    /// <summary>
    /// Category that record readers map a CdfClass onto.
    /// </summary>
    public enum TraceCategoryIds
    {
        None = 0,
        Ignore,
        Exception,
        Assert,
        Error,
        Warning,
        Support,
        Info,
        Verbose,
        Debug,
        Metrics,
    }
}

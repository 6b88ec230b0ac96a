/*
 * Supplies the current time and converts a tick count to a time.
 */
using System;

namespace Obrotro.Euem.Sems.Library
{
    internal interface ITimestampSource
    {
      DateTime Timestamp { get; }

      DateTime TimestampFor( UInt32 tickCount );
    }
}

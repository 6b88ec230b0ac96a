/*
 * Declares a plain trace sink taking a message, or a format with arguments.
 */
using System;

namespace Obrotro.Euem.Sems.Library.Tracing
{
    internal interface ISemsExternalTrace
    {
        void TraceMsg( string msg );
        void TraceMsg( String msg, params Object[] args );
    }
}

/*
 * Message-only exception raised when a watched registry key was deleted.
 */
using System;

namespace Obrotro.Cds.CdsUtilities
{
    public class RegKeyDeletedException : System.Exception
    {
        public RegKeyDeletedException(string message)
            : base(message)
        {
        }
    }
}

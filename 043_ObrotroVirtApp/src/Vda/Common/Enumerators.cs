/*
 * Defines a delegate that runs script text, returning PowerShell objects and collecting error
 * messages in an out list.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Management.Automation;

namespace Obrotro.VirtApp.Vda.Common
{
    public delegate Collection<PSObject> RunScript(string script, out List<string> errorsEncountered);
}

/*
 * Declares a class whose only member is a private constructor, so no outside code can create
 * instances.
 */
using Obrotro.VirtApp.Studio;


using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    public class GalretiaPoshClientManager
    {
        private GalretiaPoshClientManager()
        {
        }

    }//class GalretiaPoshClientManager
}//namespace

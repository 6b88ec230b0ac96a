/*
 * Copies the installer collection reference from a VDAPackageInfo, omitting Signature; both
 * objects then share one collection.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    public class SignaturelessPackageInfo
    {
        public ICollection<Installer> Installers { get; set; }
        public SignaturelessPackageInfo(VDAPackageInfo packageInfo)
        {
            Installers = packageInfo.Installers;   
        }
    }
}

/*
 * Package description holding a signature string and its installers, deserialized from JSON.
 */
using System.Collections.Generic;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    public class VDAPackageInfo
    {
        public string Signature { get; set; }
        public ICollection<Installer> Installers { get; set; }
    }
}

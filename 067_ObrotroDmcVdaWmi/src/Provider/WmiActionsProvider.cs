using System.Runtime.InteropServices;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    /// <summary>
    /// The actions provider that the service registers beside the data provider, in the actions
    /// namespace. It answers through the same WmiProvider code; only its class id differs.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("B9EA26D6-0203-40DE-AEFA-3392FC8B3AF8")]
    public class WmiActionsProvider : WmiProvider
    {
    }
}

/*
 * Identity provider choice; All is 0, and its description covers both AzureAD and AD.
 */
namespace Dravenor.Vuem.Common.Libraries
{
    public enum IdentityProviderType : int
    {
        [System.ComponentModel.Description("AzureAD or AD")]
        All = 0,
        [System.ComponentModel.Description("AD")]
        AD = 1,
        [System.ComponentModel.Description("AzureAD")]
        AzureAD = 2
    };
}

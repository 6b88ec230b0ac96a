/*
 * Enumerates product types; Unknown is zero, so it is the default.
 */
namespace Obrotro.Euem.Sems.Library
{
    internal enum ProductType
    {
        Unknown,
        XenApp,
        XenDesktop
    };
}

/*
 * Directory item kinds: Unknown (0), User (1) or Group (2).
 */
namespace Dravenor.Vuem.Common.Libraries
{
    public enum VUEMItemType : int
    {
        Unknown = 0,
        User = 0x1,
        Group = 0x2
    };
}

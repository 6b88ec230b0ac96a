/*
 * Exposes one parameterless Process call that takes no input and returns nothing.
 */
namespace Dravenor.Common.Data.Contracts
{
    public interface ICommandProcessor
    {
        void Process();
    }
}

/*
 * Declares a single parameterless Process call that returns nothing.
 */
namespace Dravenor.Common.Data
{
    public interface ICommandProcessor
    {
        void Process();
    }
}

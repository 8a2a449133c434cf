/*
 * Declares a single Trigger action with no arguments or result.
 */
namespace SolvaRel.Utility
{
    public interface ITriggerable
    {
        void Trigger();
    }
}

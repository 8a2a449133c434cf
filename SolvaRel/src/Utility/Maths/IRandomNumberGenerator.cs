/*
 * Declares a resettable integer generator exposing its seed, state and generation value.
 */
namespace SolvaRel.Utility.Maths
{
    public interface IRandomNumberGenerator
    {
        int Next();
        void Reset();

        uint Seed { get; set; }
        int State { get; }
        ulong Generation { get; set; }
    }
}

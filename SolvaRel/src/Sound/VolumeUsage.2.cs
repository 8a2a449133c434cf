/*
 * Enumerates four volume usages: none, favor, maximum and multiplier.
 */
namespace SolvaRel.Sound
{
    public enum VolumeUsage
    {
        None,
        Favor,
        Maximum,
        Multiplier
    }
}

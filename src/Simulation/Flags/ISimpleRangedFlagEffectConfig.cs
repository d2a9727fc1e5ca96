/*
 * Configuration for a flag effect that has an integer range.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal interface ISimpleRangedFlagEffectConfig
    {
        int Range { get; }
    }
}

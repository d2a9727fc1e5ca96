/*
 * Four modifier kinds: simple or percentage, each either a modifier or a multiplier.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator
{
    public enum ModifierType
    {
        SimpleModifier,
        SimpleMultiplier,
        PercentageModifier,
        PercentageMultiplier
    }
}

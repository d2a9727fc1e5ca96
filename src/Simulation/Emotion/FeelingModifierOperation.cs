/*
 * How a feeling modifier's amount applies: added as a fraction of the base, or as a multiplier.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Emotion
{
    public enum FeelingModifierOperation
    {
        AddFractionOfBase,
        Multiply
    }
}

/*
 * Flag effect that supplies a percentage modifier for the get-well probability.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    internal interface IGetWellProbPercentageModifierFlagEffect : IFlagEffect
    {
        float PercentageModifier { get; }
    }
}

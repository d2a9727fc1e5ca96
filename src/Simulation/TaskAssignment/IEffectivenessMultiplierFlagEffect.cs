/*
 * A flag effect computing an effectiveness multiplier for a character on an assignment, depending
 * on whether the character is at its location, with a working text and tabulation string passed
 * in.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal interface IEffectivenessMultiplierFlagEffect : IFlagEffect, IPersistable
    {
        [Pure]
        float CalculateMultiplier([NotNull] Assignment assignment, [NotNull] Character character, bool isAtLocation,
                                  [NotNull] LazyText working,
                                  [NotNull] string tabulation);
    }
}

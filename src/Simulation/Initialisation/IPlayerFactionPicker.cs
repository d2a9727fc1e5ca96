/*
 * Decides whether a non-null faction is a valid candidate for the player's faction.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation
{
    internal interface IPlayerFactionPicker
    {
        [Pure]
        bool IsValidCandidate([NotNull] Faction faction);
    }
}

/*
 * Supplies the actions for pressing a claim: whether the actor can press it directly, who would
 * lose if it succeeds, the choice offered when a demand is accepted, and championing the claim
 * along with its moral acts.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal interface IClaimPressingActionFactory
    {
        /// <summary>
        /// Both action names may be null.
        /// </summary>
        [PublicAPI]
        [CanBeNull]
        string DemandActionName { get; }

        [PublicAPI]
        [CanBeNull]
        string ChampionActionName { get; }

        [Pure]
        bool CanPressDirectly([NotNull] Character actor, [NotNull] Claim claim);

        /// <summary>
        /// Can return null, so callers must handle the case with no loser character.
        /// </summary>
        [Pure]
        [CanBeNull]
        Character GetLoserIfPressedSuccessfully([NotNull] Character actor, [NotNull] Claim claim);

        [Pure]
        DecisionChoice GetAcceptDemandChoice([NotNull] Character blamedCharacter,
                                             [NotNull] Character acceptingCharacter, [NotNull] Claim claim);

        /// <summary>
        /// Champion is the only method here not marked Pure, so it is the one expected to change
        /// game state.
        /// </summary>
        void Champion([NotNull] Character actor, [NotNull] Claim claim);

        [Pure]
        [NotNull, ItemNotNull]
        IEnumerable<MoralAct> GetChampionMoralActs([NotNull] Character actor, [NotNull] Claim claim);
    }
}

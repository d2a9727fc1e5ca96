/*
 * An opinion-affecting flag effect: it says whether it applies between a source and a target
 * character, what approval it gives them, a general approval, and a description.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    internal interface IOpinionFlagEffect : IFlagEffect, IPersistable
    {
        /// <summary>
        /// IsApplicableTo and GetApproval take the same character pair, so callers can test
        /// applicability before asking for approval.
        /// </summary>
        [Pure]
        bool IsApplicableTo([NotNull] Character sourceCharacter, [NotNull] Character targetCharacter);

        [Pure]
        float GetApproval([NotNull] Character sourceCharacter, [NotNull] Character targetCharacter);

        /// <summary>
        /// The approval description may be null.
        /// </summary>
        [CanBeNull]
        LazyText GetApprovalDescription();

        [Pure]
        float GetGeneralApproval();
    }
}

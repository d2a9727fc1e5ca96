/*
 * Story filter that passes a secret only while it can still be revealed: it must be revealable and
 * not yet revealed.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    /// <summary>
    /// Both conditions must hold, so revealed or non-revealable secrets fail.
    /// </summary>
    internal class CanBeRevealedFilter : Filter<Secret>
    {
        public override bool PassesFilter(Secret secret)
        {
            return secret.IsRevealable && !secret.IsRevealed;
        }

        public override string GetDescriptionScript()
        {
            return "revealable?";
        }

        public CanBeRevealedFilter() : base(null, null)
        {
        }
    }
}

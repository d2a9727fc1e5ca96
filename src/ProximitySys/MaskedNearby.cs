/*
 * Base for the three masked nearby views, which share one CoreDom lookup and one rule for when
 * masking begins.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.ProximitySys
{
    abstract class MaskedNearby<T> : MaskedListBase<T>
    {
        protected readonly CoreDom CoreDom;

        public MaskedNearby(Game game)
            : base(game)
        {
            CoreDom = game.Domains.Get<CoreDom>();
        }

        /// <summary>
        /// Masking starts only when the masked edge changes contain at least one
        /// proximity-impacting change.
        /// </summary>
        protected override bool ShouldBeginMasking()
        {
            return CoreDom.MaskedEdgeChanges.AtLeastOneProximityImpactingChange;
        }
    }
}

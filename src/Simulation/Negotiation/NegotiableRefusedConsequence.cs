/*
 * Wraps a Negotiable as persistable text that renders that negotiable's refuse-consequence
 * template when appended. Get takes an instance from the pool and sets the negotiable, and
 * OnRelease clears it.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    class NegotiableRefusedConsequence : DisposablePooledObject, IPersistableTextAppendable
    {
        [PersistableField]
        Negotiable Negotiable;

        public static NegotiableRefusedConsequence Get(Negotiable negotiable)
        {
            NegotiableRefusedConsequence consequence = Get(() => new NegotiableRefusedConsequence(), 128);
            consequence.Negotiable = negotiable;
            return consequence;
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            Negotiable = null;
        }

        /// <summary>
        /// Depends on Get having set Negotiable, since it calls through it without a check.
        /// </summary>
        public void AppendTo(LazyText text, TextContext context)
        {
            Negotiable.AppendRefuseConsequenceTo(text, context);
        }
    }
}

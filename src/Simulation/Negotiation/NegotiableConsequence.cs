/*
 * Wraps a Negotiable as persistable text that renders that negotiable's choice-description
 * template when appended. Get takes an instance from the pool and sets the negotiable, and
 * OnRelease clears it again.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    class NegotiableConsequence : DisposablePooledObject, IPersistableTextAppendable
    {
        [PersistableField]
        Negotiable Negotiable;

        public static NegotiableConsequence Get(Negotiable negotiable)
        {
            NegotiableConsequence consequence = Get(() => new NegotiableConsequence(), 128);
            consequence.Negotiable = negotiable;
            return consequence;
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            Negotiable = null;
        }

        /// <summary>
        /// Depends on Get having set Negotiable, since it calls through it directly.
        /// </summary>
        public void AppendTo(LazyText text, TextContext context)
        {
            Negotiable.AppendConsequenceTo(text, context);
        }
    }
}

/*
 * A queued character action that carries a stored request or demand, plus an optional threat, to
 * NegotiationDom when it runs; both negotiables are persisted as fields. The threat decides the
 * route. Without one, Do sends a request, and the title depends on the negotiable's type. With
 * one, Do sends a demand and the demand title is used.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    internal class NegotiationAIAction : CharacterActionOnTargetCharacter
    {
        [PersistableField]
        private Negotiable RequestOrDemand;
        [PersistableField]
        private Negotiable Threat;

        public NegotiationAIAction(Game game, Character actor, Character targetCharacter,
            Negotiable requestOrDemand, Negotiable threat = null)
            : base(game, actor, targetCharacter)
        {
            this.RequestOrDemand = requestOrDemand;
            this.Threat = threat;
        }

        /// <summary>
        /// Equal only when the base action matches, obj is also a NegotiationAIAction, the requests
        /// are equal, and the threats are both null or equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                NegotiationAIAction that = obj as NegotiationAIAction;
                if (that != null && that.RequestOrDemand.Equals(this.RequestOrDemand))
                {
                    if (that.Threat == null && this.Threat == null || this.Threat != null && this.Threat.Equals(that.Threat))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mixes in each non-null negotiable with multiplier 23, so a null one leaves the hash
        /// unchanged. Example: base 5, request hash 2, no threat gives 5*23+2 = 117.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            if (this.RequestOrDemand != null) hashCode = hashCode * 23 + this.RequestOrDemand.GetHashCode();
            if (this.Threat != null) hashCode = hashCode * 23 + this.Threat.GetHashCode();

            return hashCode;
        }

        public override void Do()
        {
            if (this.Threat == null)
            {
                Game.Domains.Get<NegotiationDom>().RespondToRequest(this.Actor, this.TargetCharacter, this.RequestOrDemand, true);
            }
            else
            {
                Game.Domains.Get<NegotiationDom>().RespondToDemand(this.Actor, this.TargetCharacter, this.RequestOrDemand, this.Threat);
            }
        }

        /// <summary>
        /// Any threat yields the demand title. Otherwise Offer and Request have their own keys, and
        /// every other type falls back to the favour-request key.
        /// </summary>
        protected override string GetTitleScriptKey(Entity context)
        {
            if (this.Threat == null)
            {
                if (this.RequestOrDemand.NegotiableType == NegotiableType.Offer)
                {
                    return "NegotiationAIAction.Offer.Title";
                }

                if (this.RequestOrDemand.NegotiableType == NegotiableType.Request)
                {
                    return "NegotiationAIAction.Request.Title";
                }

                return "NegotiationAIAction.FavourRequest.Title";
            }

            return "NegotiationAIAction.Demand.Title";
        }

        /// <summary>
        /// Threat is stored even when null, so text scripts always find both keys.
        /// </summary>
        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> dictionary = base.GetTextParameterDictionary();
            dictionary["Request"] = this.RequestOrDemand;
            dictionary["Threat"] = this.Threat;
            return dictionary;
        }
    }
}

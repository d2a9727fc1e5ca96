/*
 * Builds faction-allegiance change offers when PoliticsDom allows the actor to offer the change to
 * the target's faction. It also turns a focused leading house into a request from that house's
 * head to the player. Offers are generated, and the factory sits behind the
 * DeposeRebellionAndIndependence tutorial lock.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    class ChangeFactionAllegianceNegotiableFactory : NegotiableFactory
    {
        private readonly PoliticsDom PoliticsDom;

        public ChangeFactionAllegianceNegotiableFactory(Game game)
            : base(game)
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            this.GeneratesOffers = true;
            this.TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            // The target must be a current leader. All other eligibility is decided by
            // CanOfferChangeAllegiance, given the actor and the target's faction.
            if (targetCharacter.IsCurrent()
                && targetCharacter.IsLeader()
                && PoliticsDom.ChangeFactionAllegiance.CanOfferChangeAllegiance(actor, targetCharacter.GetFaction()))
            {
                negotiableList.Add(ChangeFactionAllegianceNegotiable.Get(Game, actor, targetCharacter, negType));
            }
        }

        public override void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> openerList)
        {
            House house = focusedEntity as House;

            // Only a leading house whose current head is not the player produces a request; its
            // head becomes the actor and the player the target.
            if (house != null
                && house.IsLeading()
                && house.GetCurrentHead() != Game.PlayerCharacter)
            {
                AppendNegotiables(
                    house.GetCurrentHead(),
                    Game.PlayerCharacter,
                    NegotiableType.Request,
                    openerList);
            }
            else
            {
                base.AppendPlayerRequests(focusedEntity, openerList);
            }
        }
    }
}

/*
 * Decides when a change-allegiance offer between two characters is possible and builds it through
 * ChangeAllegianceNegotiable.Get. It also turns a focused star system into a request from that
 * system's ruler to the player. Offers are generated, and the factory sits behind the
 * DeposeRebellionAndIndependence tutorial lock.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    class ChangeAllegianceNegotiableFactory : NegotiableFactory
    {
        public ChangeAllegianceNegotiableFactory(Game game)
            : base(game)
        {
            this.GeneratesOffers = true;
            this.TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            // The actor must be a current ruler who is not a leader. The target must be a current
            // leader.
            if (actor.IsCurrent()
                && actor.IsRuler()
                && !actor.IsLeader()
                && targetCharacter.IsCurrent()
                && targetCharacter.IsLeader())
            {
                StarSystem actorHomeSystem = actor.GetHomeSystem();

                Faction actorFaction = actorHomeSystem.Faction;
                Faction targetFaction = targetCharacter.GetFaction();

                // The target's faction must differ from the faction holding the actor's home
                // system. That faction must also be in the home system's nearby-faction list, so
                // only neighbouring factions receive the offer.
                if ((actorFaction != targetFaction) && actorHomeSystem.Get<StarProximity>().NearbyFactionList.Contains(targetFaction))
                {
                    negotiableList.Add(ChangeAllegianceNegotiable.Get(Game, actor, targetCharacter, negType));
                }
            }
        }

        public override void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> openerList)
        {
            StarSystem homeSystem = focusedEntity as StarSystem;

            // A populated system whose ruler exists and is not the player, and which has a current
            // leader, makes the ruler the actor and the player the target. Any other focused
            // entity falls through to the base behaviour.
            if (homeSystem != null
                && homeSystem.IsPopulated()
                && homeSystem.GetCurrentRuler() != null
                && homeSystem.GetCurrentRuler() != Game.PlayerCharacter
                && homeSystem.GetCurrentLeader() != null)
            {
                AppendNegotiables(
                    homeSystem.GetCurrentRuler(),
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

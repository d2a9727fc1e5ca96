/*
 * Builds "give vassal" negotiables, in which an archon hands one faction of their league over to
 * another faction. AppendNegotiables serves negotiation between any actor and target: it filters
 * on game time, status and favour strength, then adds one negotiable for each league faction that
 * PoliticsDom.GiveVassal.CanGiveAwayTo reports as Valid. The player-request overloads scan every
 * enabled, visible faction. If the player is not that faction's archon, they produce a request
 * asking its archon to give it to the player's faction. Otherwise they produce offers from the
 * player to the leaders of nearby non-vassal factions.
 */
using System.Collections.Generic;
using System.Linq;

using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    internal class GiveVassalNegotiableFactory : NegotiableFactory
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(GiveVassalNegotiableFactory));

        private readonly PoliticsDom PoliticsDom;

		private readonly VisibilityDom VisibilityDom;


		/// <summary>
		/// Caches the domains the append methods query and registers this factory for offers and
		/// favour requests, locked behind the rebellion and independence tutorial stage.
		/// </summary>
		public GiveVassalNegotiableFactory(Game game) : base(game)
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			GeneratesOffers = true;
            GeneratesFavourRequests = true;
            TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
		}

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            // During ticks 0 and 1 a non-player actor produces nothing, unless the target is the
            // player and the type is neither Offer nor FavourRequest. For example, at tick 1 an AI
            // actor making a Request to the player still passes.
            if (Game.Galaxy.CurrentTime.Tick < 2 && !actor.IsPlayerCharacter() && (!targetCharacter.IsPlayerCharacter() || negType == NegotiableType.Offer || negType == NegotiableType.FavourRequest))
                return;

            if (!actor.IsCurrent())
                return;

            if (!actor.IsArchon())
                return;

            if (!targetCharacter.IsCurrent())
                return; // only the current leader can accept a new master

            if (!targetCharacter.IsLeader())
                return;

            // A favour request needs the favours the target can call in from the actor to total at
            // least 2; a strength of 1 yields nothing.
            if (negType == NegotiableType.FavourRequest && MoralityDom.GetStrengthOfFavoursThatCanBeCalledInBy(targetCharacter, actor) < 2)
                return;

            var targetFaction = targetCharacter.GetFaction();
            var actorLeague = actor.GetLeague();

            // Each faction in the actor's league is tried in turn as the faction given away, with
            // the target's faction as the receiver, so one call can add several negotiables.
            for (int i = 0; i < actorLeague.FactionList.Count; i++)
            {
                if (PoliticsDom.GiveVassal.CanGiveAwayTo(actor, actorLeague.FactionList[i], targetFaction, null, true) != VisibleValidity.Valid)
                    continue;

                negotiableList.Add(GiveVassalNegotiable.Get(Game, actor, targetCharacter, negType, actorLeague.FactionList[i]));
            }
        }

        public override void AppendPlayerRequests(IList<Negotiable> requestList)
        {
            for (int i = 0; i < Game.Galaxy.FactionList.Count; i++)
            {
                var faction = Game.Galaxy.FactionList[i];

                if(!faction.IsEnabled || !VisibilityDom.IsVisible(faction))
                    continue;

                AppendPlayerRequests(faction, requestList);
            }
        }

        public override void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> requestList)
        {
            // The focused entity may be a faction itself or a leading house, which stands for its
            // faction; any other entity, or a house that is not leading, produces no request.
            var faction = focusedEntity as Faction;
            if(faction == null)
            {
                var house = focusedEntity as House;
                if(house != null && house.IsLeading())
                {
                    faction = house.GetFaction();
                }
            }


            if(faction == null)
                return;

            if(faction.IsPlayerFaction())
                return;

            var target = faction.GetCurrentArchon();

            // When someone else is archon, the player asks for the faction. When the player is
            // archon, the player offers it away instead.
            if(target != Game.PlayerCharacter)
            {
                var playerFaction = Game.PlayerCharacter.GetFaction();

                // Ask this faction's archon to hand it over to the player's faction
                if (PoliticsDom.GiveVassal.CanGiveAwayTo(target, faction, playerFaction, null, false) != VisibleValidity.Valid)
                    return;

                requestList.Add(GiveVassalNegotiable.Get(Game, target, Game.PlayerCharacter, NegotiableType.Request, faction));
            }
            else
            {
                // Candidate receivers are nearby factions that are not vassals; each valid one
                // gets an Offer addressed to its current leader.
                var childFactionList = faction.Get<FactionProximity>().NearbyFactionList.Where(f => !f.IsVassalFaction());

                foreach (var childFaction in childFactionList)
                {
                    if(PoliticsDom.GiveVassal.CanGiveAwayTo(Game.PlayerCharacter, faction, childFaction, null, false) != VisibleValidity.Valid)
                        continue;

                    requestList.Add(GiveVassalNegotiable.Get(Game, Game.PlayerCharacter, childFaction.GetCurrentLeader(), NegotiableType.Offer, faction));
                }
            }
        }


    }
}

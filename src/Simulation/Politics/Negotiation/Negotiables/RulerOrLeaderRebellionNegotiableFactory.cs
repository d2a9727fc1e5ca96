/*
 * Generates only rebellion threats, and only from a current ruler. A ruler who is also a leader
 * may threaten a current archon of the same league when LeaderRebellion.CanRebel allows it. Any
 * other ruler may threaten the current leader of their own faction when RulerRebellion.IsValid
 * holds.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    internal class RulerOrLeaderRebellionNegotiableFactory : NegotiableFactory
    {
        private readonly PoliticsDom PoliticsDom;

        public RulerOrLeaderRebellionNegotiableFactory(Game game) : base(game)
        {
            GeneratesAsks = false;
            GeneratesResponses = false;
            GeneratesThreats = true;
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            if(!actor.IsCurrent() || !actor.IsRuler())
                return;

            // The leader check comes first and returns at once, so a ruler who is also a leader
            // never reaches the ruler branch.
            if (actor.IsLeader())
            {
                if(!targetCharacter.IsCurrent() || !targetCharacter.IsArchon())
                    return;

                if(actor.GetLeague() != targetCharacter.GetLeague())
                    return;

                if(!PoliticsDom.LeaderRebellion.CanRebel(actor))
                    return;

                negotiableList.Add(RulerOrLeaderRebellionNegotiable.Get(Game, actor, targetCharacter));

                return;
            }

            if(!targetCharacter.IsCurrent() || !targetCharacter.IsLeader())
                return;

            if (actor.GetFaction() != targetCharacter.GetFaction())
                return;

            if(!PoliticsDom.RulerRebellion.IsValid(actor))
                return;

            negotiableList.Add(RulerOrLeaderRebellionNegotiable.Get(Game, actor, targetCharacter));
        }
    }
}

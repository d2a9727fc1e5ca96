/*
 * Offers war declarations as threats only, for current leader targets whose faction the actor may
 * declare war on, as decided by WarDom. The factory sits behind the WarAndAttackSystem tutorial
 * lock.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    class DeclareWarNegotiableFactory : NegotiableFactory
    {
        private readonly WarDom WarDom;

        public DeclareWarNegotiableFactory(Game game)
            : base(game)
        {
            WarDom = Game.Domains.Get<WarDom>();

            // Asks and responses are switched off, so this factory yields only threats.
            this.GeneratesAsks = false;
            this.GeneratesResponses = false;
            this.GeneratesThreats = true;
            this.TutorialLock = TutorialLock.WarAndAttackSystem;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            // The target must be a current leader. CanDeclareWar then checks the actor against the
            // target's faction, with its flag set to true.
            if (targetCharacter.IsCurrent()
                && targetCharacter.IsLeader()
                && WarDom.DeclareWar.CanDeclareWar(actor, targetCharacter.GetFaction(), true))
            {
                negotiableList.Add(DeclareWarNegotiable.Get(Game, actor, targetCharacter));
            }
        }
    }
}

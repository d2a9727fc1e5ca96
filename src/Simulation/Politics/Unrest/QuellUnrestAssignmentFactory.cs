/*
 * Offers the quell-unrest assignment, a Military-role task against unrest on a house's home
 * system. AI houses are offered it only when their home system has a rebellion probability above
 * zero. The player is offered it only when acting on their own home system. Both paths, and the
 * assignee-driven action, build it through QuellUnrestAssignment.Get, and the SystemRebellionDom
 * cached in the constructor serves the AI check.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    class QuellUnrestAssignmentFactory : AssignmentFactory
    {
        private SystemRebellionDom SystemRebellionDom;

        public QuellUnrestAssignmentFactory(Game game)
            : base(game, "Unrest.QuellUnrestAssignmentFactory", HouseRole.Military, typeof(QuellUnrestAssignment), "Unrest.QuellUnrestAssignment.Title.StarSystem")
        {
            this.IsLocationSensitive = true;
            this.IsOngoing = false;
            this.AdditionalStartCost = Cost.Money_Small;
            this.Duration = 50f;
            // Set because the assignment reads House.HomeSystem live rather than storing a fixed
            // target.
            this.StopsIfHomeSystemChanges = true;
            this.IconID = "assignment_quellunrest";
            this.UpdateImageKey = "quellunrest";
            this.TutorialLock = TutorialLock.UnrestAssignments;
            this.SystemRebellionDom = this.Game.Domains.Get<SystemRebellionDom>();
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // Always names the player house's home system, even when the list is built for an AI
            // house.
            text.Append((object) "Lowered Unrest (Rebellion Risk) on ", (object) this.Game.PlayerHouse.HomeSystem, (object) null, (object) null, (object) null, (object) null, (object) null, (object) null, (object) null);
        }

        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            // A probability of exactly 0 yields no offer, so calm AI houses are never offered the
            // task.
            if (this.SystemRebellionDom.GetProb(house.HomeSystem) > 0f)
                list.Add(QuellUnrestAssignment.Get(this.Game, this, house));
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // Casting both sides to object forces a reference comparison; a non-StarSystem target
            // becomes null and fails the test unless the home system is itself null.
            if ((object) (target as StarSystem) != (object) this.Game.PlayerHouse.HomeSystem)
                return;
            list.Add(QuellUnrestAssignment.Get(this.Game, this, this.Game.PlayerHouse));
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return (ICharacterAction) new QuellUnrestAssignmentFactory.QuellUnrestAssigneeAction(this.Game, this, assignee);
        }

        private class QuellUnrestAssigneeAction : AssignmentFactory.AssigneePlayerAction<QuellUnrestAssignmentFactory>
        {
            public QuellUnrestAssigneeAction(Game game, QuellUnrestAssignmentFactory factory, Character assignee)
                : base(game, factory, assignee)
            {
            }

            protected override Assignment GetAssignment()
            {
                return QuellUnrestAssignment.Get(this.Game, this.Factory, this.Game.PlayerHouse);
            }
        }
    }
}

/*
 * Offers the infrastructure assignment for systems inside a house's domain. The economy domain is
 * fetched once in the constructor and reused by the AI path. That path proposes every domain
 * system whose economy the house's current head may invest in. The player path accepts a selected
 * system in the player's domain and leaves the investment check to the assignment's own validity.
 * The assignee-driven action builds the same assignment for a system picked later.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    [UsedImplicitly]
    internal class MaintainColonyAssignmentFactory : AssignmentOnSystemFactory
    {
        private EconomyDom EconomyDom;

        public MaintainColonyAssignmentFactory(Game game)
            : base(game, "Economy.MaintainColonyAssignmentFactory", HouseRole.Administration, typeof(MaintainColonyAssignment), "Economy.MaintainColonyAssignment.Title.StarSystem")
        {
            IsLocationSensitive = true;
            CanOnlyTargetDomainSystems = true;
            IsOngoing = false;
            IconID = "assignment_maintain";
            UpdateImageKey = "repairsinternal";
            TutorialLock = TutorialLock.MaintainColonyAssignment;

            // Cached here because AppendUnassignedFilteredAI needs it once for every system in the
            // domain.
            EconomyDom = Game.Domains.Get<EconomyDom>();
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("<av>1</av> to the Infrastructure Level of chosen system");
        }
        
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            // The system collection is disposed at the end of this block, so only the systems
            // passed on as targets are kept.
            using (var systems = CoreDom.Traversal.GetSystems(house.GetDomain()))
            {
                for (int i = 0; i < systems.Count; i++)
                {
                    if (EconomyDom.CanEconomyBeInvestedIn(house.GetCurrentHead(), systems[i]))
                    {
                        list.Add(MaintainColonyAssignment.Get(Game, this, house, systems[i]));
                    }
                }
            }
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            var targetSystem = target as StarSystem;
            // Unlike the AI path, no investment check is made here;
            // MaintainColonyAssignment.IsValid applies it.
            if (targetSystem != null && CoreDom.Traversal.IsMemberOfDomainOf(Game.PlayerHouse, targetSystem))
            {
                list.Add(MaintainColonyAssignment.Get(Game, this, Game.PlayerHouse, targetSystem));
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new MaintainColonyAssigneeAction(Game, this, assignee);
        }

        private class MaintainColonyAssigneeAction : AssigneePlayerActionOnSystem<MaintainColonyAssignmentFactory>
        {
            public MaintainColonyAssigneeAction(Game game, MaintainColonyAssignmentFactory factory, Character assignee) : base(game, factory, assignee)
            {
            }

            protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
            {
                return MaintainColonyAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
            }
        }
    }
}

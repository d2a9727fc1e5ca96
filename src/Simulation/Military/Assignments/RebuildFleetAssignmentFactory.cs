/*
 * Factory for the replenish-rate assignment on a star system, filed under the Administration role
 * while it shares the military tutorial lock. AI houses get one candidate for each system that
 * domain traversal finds in their domain. The player is offered it on a populated system that the
 * player house rules or masters directly or indirectly. The assignee-driven action creates the
 * assignment for the player house once a target system is picked.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments
{
    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.RevisedTutorial;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Roles;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
    using Telmetra.StarDynasties.Engine.Text;

    using System.Collections.Generic;

    internal class RebuildFleetAssignmentFactory : AssignmentOnSystemFactory
    {
        /// <summary>
        /// The factory belongs to the Administration role, though the assignment and its texts
        /// belong to the Military area.
        /// </summary>
        public RebuildFleetAssignmentFactory(Game game)
            : base(game, "Military.RebuildFleetAssignmentFactory", HouseRole.Administration, typeof(RebuildFleetAssignment), "Military.RebuildFleetAssignment.Title.StarSystem")
        {
            // Targeting is tied to a location and limited to the house's own domain systems.
            IsLocationSensitive = true;
            CanOnlyTargetDomainSystems = true;
            IconID = "assignment_rebuildfleet";
            UpdateImageKey = "shipbuilding";
            TutorialLock = TutorialLock.AllMilitaryAssignments;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("Bonus to the fleet replenish rate in a chosen system");
        }

        /// <summary>
        /// One candidate for each domain system, unfiltered; the pooled list is disposed when the
        /// using block ends.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            // Only appear on every system under our control
            using (PooledList<StarSystem> systems = CoreDom.Traversal.GetSystems(house.GetDomain()))
            {
                foreach (StarSystem system in systems)
                {
                    list.Add(RebuildFleetAssignment.Get(Game, this, house, system));
                }
            }
        }

        /// <summary>
        /// Make available for any populated Star System we control or indirectly control
        /// </summary>
        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // Non-system targets and unpopulated systems add nothing.
            if (target is StarSystem targetSystem && targetSystem.IsPopulated())
            {
                // Control through vassals counts: the player need only be a direct or indirect
                // master of the ruling house.
                if (targetSystem.RulingHouse.IsPlayerHouse() || CoreDom.Traversal.IsDirectOrIndirectMaster(Game.PlayerHouse, targetSystem.RulingHouse))
                {
                    list.Add(RebuildFleetAssignment.Get(Game, this, Game.PlayerHouse, targetSystem));
                }
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new RebuildFleetAssigneeAction(Game, this, assignee);
        }

        private class RebuildFleetAssigneeAction : AssigneePlayerActionOnSystem<RebuildFleetAssignmentFactory>
        {
            public RebuildFleetAssigneeAction(Game game, RebuildFleetAssignmentFactory factory, Character assignee) : base(game, factory, assignee)
            {
            }

            /// <summary>
            /// Always builds the assignment for Game.PlayerHouse on the system the player picked.
            /// </summary>
            protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
            {
                return RebuildFleetAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
            }
        }

    }
}

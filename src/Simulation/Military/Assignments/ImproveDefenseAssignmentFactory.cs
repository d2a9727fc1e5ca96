/*
 * Factory for the Military-role defence assignment that targets one star system. For AI houses it
 * offers one candidate for each system that domain traversal returns for the house's domain. For
 * the player it offers a candidate only on a populated system ruled by the player house or by a
 * house the player house masters directly or indirectly. The assignee-driven player action builds
 * the same assignment for the player house once a target system is picked.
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

    internal class ImproveDefenseAssignmentFactory : AssignmentOnSystemFactory
    {
        public ImproveDefenseAssignmentFactory(Game game)
            : base(game, "Military.ImproveDefenseAssignmentFactory", HouseRole.Military, typeof(ImproveDefenseAssignment), "Military.ImproveDefenseAssignment.Title.StarSystem")
        {
            // Targeting is tied to a location and limited to systems inside the house's domain,
            // and the assignment stays behind the military tutorial lock.
            IsLocationSensitive = true;
            CanOnlyTargetDomainSystems = true;
            IconID = "assignment_improvedefense";
            UpdateImageKey = "defensiveaction";
            TutorialLock = TutorialLock.AllMilitaryAssignments;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("Gain a bonus to your fleet strength when defending a chosen system");
        }

        /// <summary>
        /// Adds one candidate for each system, with no population or threat filter; the pooled
        /// system list is disposed when the using block ends.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            // Only appear on every system under our control
            using (PooledList<StarSystem> systems = CoreDom.Traversal.GetSystems(house.GetDomain()))
            {
                foreach (StarSystem system in systems)
                {
                    list.Add(ImproveDefenseAssignment.Get(Game, this, house, system));
                }
            }
        }

        /// <summary>
        /// Make available for any populated Star System we control or indirectly control
        /// </summary>
        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // Any other target type, and an unpopulated system, adds nothing.
            if (target is StarSystem targetSystem && targetSystem.IsPopulated())
            {
                // Either the player rules the system or is above its ruler in the master chain,
                // possibly through intermediate houses.
                if (targetSystem.RulingHouse.IsPlayerHouse() || CoreDom.Traversal.IsDirectOrIndirectMaster(Game.PlayerHouse, targetSystem.RulingHouse))
                {
                    list.Add(ImproveDefenseAssignment.Get(Game, this, Game.PlayerHouse, targetSystem));
                }
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new ImproveDefenseAssigneeAction(Game, this, assignee);
        }

        private class ImproveDefenseAssigneeAction : AssigneePlayerActionOnSystem<ImproveDefenseAssignmentFactory>
        {
            public ImproveDefenseAssigneeAction(Game game, ImproveDefenseAssignmentFactory factory, Character assignee) : base(game, factory, assignee)
            {
            }

            /// <summary>
            /// The assignment is always created for Game.PlayerHouse, whichever system is chosen.
            /// </summary>
            protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
            {
                return ImproveDefenseAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
            }
        }

    }
}

/*
 * Factory for system-targeted custom assignments built from one LimitedFixedAssignmentOnSystem
 * definition. Its settings are copied at construction, and it marks the assignment as location
 * sensitive. It offers an instance only for a StarSystem target that passes the definition's
 * unassigned check, and never to AI houses. The definition can be replaced in place by a reloaded
 * one with the same creatable name.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class CustomAssignmentOnSystemFactory
        : AssignmentOnSystemFactory,
        ICustomAssignmentFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomAssignmentOnSystemFactory));

        public LimitedFixedAssignmentOnSystem LimitedFixedAssignment
        {
            get;
            private set;
        }

        public CustomAssignmentOnSystemFactory(Game game, LimitedFixedAssignmentOnSystem limitedFixedAssignment)
            : base(game, limitedFixedAssignment.TextKey, limitedFixedAssignment.RelatedSkill, typeof(CustomAssignmentOnSystem), "CustomAssignment")
        {
            LimitedFixedAssignment = limitedFixedAssignment;
            // Sets the house type the base factory uses as the minimum.
            MinimumHouseType = HouseType.Leading;
            this.IsOngoing = false;
            this.Duration = LimitedFixedAssignment.Duration;
            this.IconID = limitedFixedAssignment.IconID;
            // Marks the assignment as location sensitive, like the character variant.
            this.IsLocationSensitive = true;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // No target exists at factory level, so a null system is passed for the description.
            LimitedFixedAssignment.AppendEffectDescription(text, null);
        }

        /// <summary>
        /// Left empty, so AI houses are never offered it.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // Targets that are not star systems give null and add nothing.
            StarSystem starSystem = target as StarSystem;
            if (starSystem != null && LimitedFixedAssignment.IsValidUnassigned(starSystem))
            {
                list.Add(CustomAssignmentOnSystem.Get(Game, this, starSystem));
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return null;
        }

        /// <summary>
        /// Matches on CreateableName. Same name with a different subtype leaves the property null
        /// and returns false; a different name leaves it unchanged.
        /// </summary>
        public bool ReplaceAssignmentIfEquivalent(LimitedFixedAssignmentBase limitedFixedAssignment)
        {
            if (LimitedFixedAssignment.CreateableName == limitedFixedAssignment.CreateableName)
            {
                this.LimitedFixedAssignment = limitedFixedAssignment as LimitedFixedAssignmentOnSystem;
                return this.LimitedFixedAssignment != null;
            }
            return false;
        }
    }
}

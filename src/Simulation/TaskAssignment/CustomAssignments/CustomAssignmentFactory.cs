/*
 * Factory that turns one LimitedFixedAssignment definition into offerable CustomAssignment
 * instances. The constructor copies the text key, skill, duration and icon from the definition. It
 * also marks the assignment as not ongoing and requires a house of at least Leading type.
 * Instances are offered only to the player and only when the definition says it is valid. The
 * definition can be replaced in place when a reloaded one has the same creatable name.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class CustomAssignmentFactory
        : AssignmentFactory,
        ICustomAssignmentFactory
    {
        public LimitedFixedAssignment LimitedFixedAssignment
        {
            get;
            private set;
        }

        public CustomAssignmentFactory(Game game, LimitedFixedAssignment limitedFixedAssignment)
            : base(game, limitedFixedAssignment.TextKey, limitedFixedAssignment.RelatedSkill, typeof(CustomAssignment), "CustomAssignment")
        {
            LimitedFixedAssignment = limitedFixedAssignment;
            // Sets the house type the base factory uses as the minimum.
            MinimumHouseType = HouseType.Leading;
            this.IsOngoing = false;
            // Duration is copied once at construction and is not refreshed by
            // ReplaceAssignmentIfEquivalent.
            this.Duration = LimitedFixedAssignment.Duration;
            this.IconID = limitedFixedAssignment.IconID;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            LimitedFixedAssignment.AppendEffectDescription(text);
        }

        /// <summary>
        /// Left empty, so AI houses are never offered this assignment.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // An assignment is added only when the target is the player house and the definition's
            // unassigned validity check passes.
            if ((target as House).IsPlayerHouse() && LimitedFixedAssignment.IsValidUnassigned())
            {
                list.Add(CustomAssignment.Get(Game, this));
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return null;
        }

        /// <summary>
        /// Matches on CreateableName. If the names match but the new definition is not a
        /// LimitedFixedAssignment, the property becomes null and false is returned. If the names
        /// differ, nothing changes.
        /// </summary>
        public bool ReplaceAssignmentIfEquivalent(LimitedFixedAssignmentBase limitedFixedAssignment)
        {
            if (LimitedFixedAssignment.CreateableName == limitedFixedAssignment.CreateableName)
            {
                this.LimitedFixedAssignment = limitedFixedAssignment as LimitedFixedAssignment;
                return this.LimitedFixedAssignment != null;
            }
            return false;
        }
    }
}

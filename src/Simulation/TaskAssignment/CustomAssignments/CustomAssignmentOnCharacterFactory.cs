/*
 * Factory for character-targeted custom assignments built from one
 * LimitedFixedAssignmentOnCharacter definition. Its settings are copied at construction, and it
 * marks the assignment as location sensitive. It offers an instance only for a Character target
 * that passes the definition's unassigned check, and never to AI houses. The definition can be
 * replaced in place when a reloaded one has the same creatable name.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class CustomAssignmentOnCharacterFactory
        : AssignmentOnCharacterFactory,
        ICustomAssignmentFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomAssignmentOnSystemFactory));

        public LimitedFixedAssignmentOnCharacter LimitedFixedAssignment
        {
            get;
            private set;
        }

        public CustomAssignmentOnCharacterFactory(Game game, LimitedFixedAssignmentOnCharacter limitedFixedAssignment)
            : base(game, limitedFixedAssignment.TextKey, limitedFixedAssignment.RelatedSkill, typeof(CustomAssignmentOnCharacter), "CustomAssignment")
        {
            LimitedFixedAssignment = limitedFixedAssignment;
            // Sets the house type the base factory uses as the minimum.
            MinimumHouseType = HouseType.Leading;
            this.IsOngoing = false;
            this.Duration = LimitedFixedAssignment.Duration;
            this.IconID = limitedFixedAssignment.IconID;
            // Location sensitivity is set here, unlike the untargeted CustomAssignmentFactory.
            this.IsLocationSensitive = true;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // No target exists at factory level, so the description is built with a null
            // character.
            LimitedFixedAssignment.AppendEffectDescription(text, null);
        }

        /// <summary>
        /// Left empty, so AI houses never get this assignment.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // Non-character targets give null and are skipped without adding anything.
            Character character = target as Character;
            if (character != null && LimitedFixedAssignment.IsValidUnassigned(character))
            {
                list.Add(CustomAssignmentOnCharacter.Get(Game, this, character));
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return null;
        }

        /// <summary>
        /// Matches on CreateableName. A matching name with a definition of another subtype leaves
        /// the property null and returns false.
        /// </summary>
        public bool ReplaceAssignmentIfEquivalent(LimitedFixedAssignmentBase limitedFixedAssignment)
        {
            if (LimitedFixedAssignment.CreateableName == limitedFixedAssignment.CreateableName)
            {
                this.LimitedFixedAssignment = limitedFixedAssignment as LimitedFixedAssignmentOnCharacter;
                return this.LimitedFixedAssignment != null;
            }
            return false;
        }
    }
}

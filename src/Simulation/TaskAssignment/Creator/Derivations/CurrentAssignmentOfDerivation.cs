/*
 * Derives a character's current assignment for story scripts, adding nothing when the character
 * has no CharacterAssignment component, and supplies the phrase used before the subject when the
 * derivation is written out in script text.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    class CurrentAssignmentOfDerivation : Derivation<Assignment, Character>
    {
        public CurrentAssignmentOfDerivation()
        {
            HelpInfo = "Returns the assignment that the given character is currently working on";
        }

        protected override void Derive(Character character)
        {
            var assignment = character.Get<CharacterAssignment>();
            if (assignment == null)
            {
                return;
            }

            AddDerived(assignment.CurrentAssignment);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the current assignment of ";
        }
    }
}

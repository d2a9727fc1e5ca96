/*
 * Exposes an assignment's remaining turns as a numeric story property. Ongoing assignments report
 * 0, and any other assignment reports CalculateTurnsLeft. The description script is the prefix
 * 'turns remaining of '.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Text;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    /// <summary>
    /// Returns the number turn left 
    /// </summary>
    internal class AssignmentTurnsLeftProperty : NumericProperty<Assignment>
    {
        public AssignmentTurnsLeftProperty()
            : base(null, null, -100, 100)
        {
            this.HelpInfo = "This property is zero if the assignment is ongoing";
        }

        public override float GetValue(Assignment ment)
        {
            // The ongoing check comes first, so CalculateTurnsLeft is never called for an ongoing
            // assignment.
            if (ment.IsOngoing) return 0;
            return ment.CalculateTurnsLeft();            
        }

        public override string GetDescriptionScript()
        {
            return "turns remaining of ";
        }
    }

}

using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    /// <summary>
    /// This filter checks whether or not the character _could_ be assigned a task (regardless of if they are already assigned or not).
    /// </summary>
    internal class CanBeAssignedTaskFilter : Filter<Character>
    {
        private AssignmentDom AssignmentDom;

        public CanBeAssignedTaskFilter()
            : base(null,null)
        {
            this.HelpInfo = "Is it possible to assign a task to this character?";
        }

        /// <summary>
        /// AssignmentDom is cached here, and PassesFilter assumes it has run with a Game set.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.AssignmentDom = this.Game == null ? null : this.Game.Domains.Get<AssignmentDom>();
        }

        public override bool PassesFilter(Character character)
        {
            // Only asks whether the character could be assigned; an existing assignment is not
            // checked.
            return AssignmentDom.CanBeAssigned(character);
        }

        public override string GetDescriptionScript()
        {
            return "assignable to a task";
        }

    }
}

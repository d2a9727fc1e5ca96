/*
 * Passes an assignment only when it implements ICustomAssignmentWithReference and its reference
 * type equals the editor string. The as-cast yields null for any other assignment, and such
 * assignments always fail. The comparison is exact and case-sensitive, so "Spy" and "spy" differ.
 * This is the single-assignment counterpart of the house-level reference-type filter.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
	using System;
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using log4net;
	using CustomAssignments;

	internal class IsReferenceTypeFilter : ComplexFilter<Assignment>
	{
		private static ILog Log = LogManager.GetLogger(typeof(IsReferenceTypeFilter));

		// The string to match in the assignment
		private readonly StoryStringNode ReferenceType;

		public IsReferenceTypeFilter()
		{
			this.AddFixedChild(this.ReferenceType = new StoryStringNode("Reference Type", "Note this is only relevant to custom assignments"));
		}

		public override bool PassesFilter(Assignment assignment)
		{
			ICustomAssignmentWithReference custom = assignment as ICustomAssignmentWithReference;
			return (custom != null && custom.ReferenceType == this.ReferenceType.GetValue());
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Filter.IsAssignmentType");
		}
	}
}

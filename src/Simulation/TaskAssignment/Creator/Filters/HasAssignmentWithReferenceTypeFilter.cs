/*
 * Passes a house when any of its active assignments is a custom assignment whose reference type
 * equals the string entered in the editor. Assignments that don't implement
 * ICustomAssignmentWithReference are skipped, and the scan stops at the first match. An empty list
 * gives false, and each house passed in must carry a HouseAssignment component.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
	using System;
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using CustomAssignments;

	internal class HasAssignmentWithReferenceTypeFilter : ComplexFilter<House>
	{
		// The string to match in the assignment
		private readonly StoryStringNode ReferenceTypeNode;

		public HasAssignmentWithReferenceTypeFilter()
		{
			this.AddFixedChild(this.ReferenceTypeNode = new StoryStringNode(
				"Reference Type",
				"Note this is only relevant to custom assignments"));
		}

		public override bool PassesFilter(House house)
		{
			HouseAssignment houseAssignment = house.Get<HouseAssignment>();

			for (int i = 0; i < houseAssignment.ActiveAssignmentList.Count; ++i)
			{
				ICustomAssignmentWithReference reference = houseAssignment.ActiveAssignmentList[i] as ICustomAssignmentWithReference;

				if (reference != null)
				{
					// String == compares ordinally and case-sensitively, so "Spy" does not match
					// "spy".
					if (reference.ReferenceType == this.ReferenceTypeNode.GetValue())
					{
						return true;
					}
				}
			}

			return false;
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Filter.HasAssignmentWithReferenceType");
		}
	}
}

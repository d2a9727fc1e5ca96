/*
 * Exposes how many active assignments a house has as a numeric property, passing 0 and 100 to the
 * base. A house without a HouseAssignment component yields 0.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Property;

	internal class ActiveAssignmentsProperty : NumericProperty<House>
	{
		public ActiveAssignmentsProperty() 
			: base(null, null, 0f, 100f)
		{
		}

		public override float GetValue(House house)
		{
			// A house lacking the component counts as having no assignments, so the method returns
			// 0 rather than dereferencing null.
			HouseAssignment houseAssignment = house.Get<HouseAssignment>();

			if (houseAssignment != null)
			{
				return houseAssignment.ActiveAssignmentList.Count;
			}

			return 0f;
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Property.ActiveAssignments");
		}
	}
}

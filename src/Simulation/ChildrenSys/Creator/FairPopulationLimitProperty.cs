/*
 * Numeric story property that reads a house's fair population limit from its
 * HouseChildrenComponent, with a range of 0 to 100 given to the base.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Core.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
	class FairPopulationLimitProperty : NumericProperty<House>
	{
		public FairPopulationLimitProperty() : base(0,100)
		{
		}
		public override float GetValue(House house)
		{
			// A null house or a missing component gives 0.
			return house?.Get<HouseChildrenComponent>()?.GetFairPopulationLimit() ?? 0;
		}

		public override string GetDescriptionScript() => "house population size limit";
	}
}

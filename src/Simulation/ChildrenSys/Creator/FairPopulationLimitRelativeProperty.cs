/*
 * Story property for a house built from NumMembersProperty and FairPopulationLimitProperty, with a
 * range of 0 to 2; the base class relates the two.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Core.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
	class FairPopulationLimitRelativeProperty : RelativeNumericProperty<House,NumMembersProperty,FairPopulationLimitProperty >
	{
		public FairPopulationLimitRelativeProperty() : base(0,2)
		{
		}
	}
}

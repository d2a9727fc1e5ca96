using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	/// <summary>
	/// An event channel added to each Character and House when it is enabled, delivering
	/// CouncilMemberChangedEventArgs to subscribers.
	/// </summary>
	[AttachOnEnable(typeof(Character))]
	[AttachOnEnable (typeof(House))]
	internal class CouncilMemberChangedEvent
		: Engine.DomainComponentModel.EntityEvent<CouncilMemberChangedEventArgs>
	{
	}
}

/*
 * A per-StarSystem event channel, attached when the system is created, that hands
 * InfrastructureLevelChangedEventArgs to its subscribers.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components
{
	[AttachOnCreate(typeof(StarSystem))]
	internal class InfrastructureLevelChangedEvent
		: EntityEvent<InfrastructureLevelChangedEventArgs>
	{
	}
}

/*
 * Entity event carrying a War, declared to attach to Faction entities when enabled.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Events {
	[AttachOnEnable( typeof( Faction ), false )]
	internal class WarStartedEvent : EntityEvent<War> {
	}
}

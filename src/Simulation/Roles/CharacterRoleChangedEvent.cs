/*
 * An event channel added to each Character and House when it is enabled, delivering
 * CharacterRoleChangedEventArgs to subscribers.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	[AttachOnEnable(typeof(Character))]
	[AttachOnEnable (typeof(House))]
	internal class CharacterRoleChangedEvent
		: EntityEvent<CharacterRoleChangedEventArgs>
	{
	}
}

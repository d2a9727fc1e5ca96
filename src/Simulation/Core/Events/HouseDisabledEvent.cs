using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	/// <summary>
	/// The event is published before base.OnDisable so the House is still live for subscribers.
	/// </summary>
	[AttachOnCreate(typeof(House), false)]
	// HouseDeletedEvent refuses to work if we have additional entity events associated with components so we use this approach instead
	// doing the event publication inside OnDisable rather than OnRemove
	internal class HouseDisabledEvent : EntityEvent<House>
	{
		public override void OnDisable()
		{
			Publish(Entity as House);
			base.OnDisable();
		}
	}
}

/*
 * Declares an event attached to every House and StarSystem when created, and detached on disable.
 * Its arguments name the star system whose ruling house changed, together with the previous and
 * new ruling house.
 */
#region

using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnCreate(typeof (House), false), AttachOnCreate(typeof (StarSystem), false), DetachOnDisable(false)]
	internal class RulingHouseChangedEvent : EntityEvent<RulingHouseChangedEventArgs>
	{
	}

	internal class RulingHouseChangedEventArgs
	{

		public readonly StarSystem StarSystem;
		public readonly House PrevRulingHouse;
		public readonly House NewRulingHouse;

		public RulingHouseChangedEventArgs(StarSystem starSystem, House prevRulingHouse, House newRulingHouse)
		{
			StarSystem = starSystem;
			PrevRulingHouse = prevRulingHouse;
			NewRulingHouse = newRulingHouse;
		}

	}
}

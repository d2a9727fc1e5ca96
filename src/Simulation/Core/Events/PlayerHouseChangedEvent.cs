/*
 * Declares a persistable event attached to each Galaxy when it is created. Its arguments carry the
 * previous and new player house, and PlayerHomeSystemChangedEvent treats either of them as
 * possibly null.
 */
#region

using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnCreate(typeof (Galaxy), false)]
	internal class PlayerHouseChangedEvent : EntityEvent<PlayerHouseChangedEventArgs>, IPersistable
	{
	}

	internal class PlayerHouseChangedEventArgs
	{
		public readonly House PrevPlayerHouse;
		public readonly House NewPlayerHouse;

		public PlayerHouseChangedEventArgs(House prevPlayerHouse, House newPlayerHouse)
		{
			PrevPlayerHouse = prevPlayerHouse;
			NewPlayerHouse = newPlayerHouse;
		}

	}
}

/*
 * Declares an event attached to each StarSystem and Faction when created, and detached on disable.
 * Its arguments carry the system and its previous and new faction. SystemLeagueChangedEvent and
 * SubjectTerritoryChangedEvent derive league and territory updates from it.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

#region


#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnCreate(typeof (StarSystem), false), AttachOnCreate(typeof (Faction), false), DetachOnDisable(false)]
	internal class SystemFactionChangedEvent : EntityEvent<SystemFactionChangedEventArgs>
	{
	}

	internal class SystemFactionChangedEventArgs
	{
		public readonly StarSystem StarSystem;
		public readonly Faction PrevFaction;
		public readonly Faction NewFaction;

		public SystemFactionChangedEventArgs(StarSystem starSystem, Faction prevFaction, Faction newFaction)
		{
			StarSystem = starSystem;
			PrevFaction = prevFaction;
			NewFaction = newFaction;
		}
		
	}
}

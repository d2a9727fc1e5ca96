using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {
	/// <summary>
	/// When the player's faction is part of a league, it should see all systems of all factions of the league,
	/// as their factions are allies.
	/// </summary>
	internal class PlayerAwareOfLeagueSystems : VisibilityRule, IEntityEventSubscriber<FactionLeagueChangedEventArgs>, IEntityEventSubscriber<SystemFactionChangedEventArgs>, IEntityEventSubscriber<PlayerCharacterChangedEventArgs> {

		public PlayerAwareOfLeagueSystems(Game game) : base(game) {
			CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
			CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
			CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
		}

		/// <summary>
		/// Rebuilds awareness from scratch: collects the systems of every faction in the player's
		/// league into one pooled list and makes the player aware of all of them in a single call.
		/// Does nothing when there is no player character or the player is in no league.
		/// </summary>
		public override void EnsureCorrect() {
			if (Game.PlayerCharacter != null && Game.PlayerCharacter.GetLeague() != null) {
				using (PooledList<StarSystem> systemList = PooledList<StarSystem>.Get()) {
					IList<Faction> factionList = Game.PlayerCharacter.GetLeague().FactionList;
					for (int i = 0; i < factionList.Count; i++) {
						systemList.AddFromList(factionList[i].SystemList);
					}
					VisibilityDom.EnsureAwarenessOf(systemList);
				}
			}
		}

		/// <summary>
		/// Only a league being joined is handled here. Losing awareness is left to visibility
		/// itself, as the existing comment explains.
		/// </summary>
		public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs) {
			if (Game.PlayerCharacter != null
				&& eventArgs.NewLeague != null //if NewLeague is null, it means the league's being destroyed, and IsVisible will become false for anything that is "new" to the character, such as that league's systems. Anything that becomes non-visible will automatically get removed from the web, so we don't need to do the same explicitly
				&& eventArgs.NewLeague == Game.PlayerCharacter.GetLeague()) {
				if (eventArgs.Faction.IsPlayerFaction()) {
					//if the player's faction joined/left a league, recalculate everything
					EnsureCorrect();
				}
				else {
					//otherwise, it means that a faction is joining the player's league, so its systems will now get visibility
					VisibilityDom.EnsureAwarenessOf(eventArgs.Faction.SystemList);
				}
			}
		}

		public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs) {
			// A system changing hands only matters when its new owner is in the player's league.
			// The single system is added rather than recomputing the whole league.
			if (Game.PlayerCharacter != null && eventArgs.NewFaction != null && eventArgs.NewFaction.League != null && eventArgs.NewFaction.League == Game.PlayerCharacter.GetLeague()) {
				VisibilityDom.EnsureAwarenessOf(eventArgs.StarSystem);
			}
		}

		/// <summary>
		/// The player's league may differ after a player change, so the full set is recomputed.
		/// </summary>
		public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs) {
			EnsureCorrect();
		}

	}
}

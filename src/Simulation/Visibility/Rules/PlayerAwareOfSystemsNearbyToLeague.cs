using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {
	/// <summary>
	/// When the player's faction is part of a league, it should be aware of all systems nearby to the league,
	/// but no guarantees of visibility for what's in the systems themselves
	/// </summary>
	internal class PlayerAwareOfSystemsNearbyToLeague : VisibilityRule, IEntityEventSubscriber<NearbySystemsOfLeagueChangedEventArgs>, IEntityEventSubscriber<PlayerCharacterChangedEventArgs> {

		public PlayerAwareOfSystemsNearbyToLeague(Game game) : base(game) {
			Game.Domains.Get<ProximityDom>().NearbySystemsOfLeagueChangedEvent.Subscribe(this);
			CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
		}

		/// <summary>
		/// Uses the league's cached nearby-system list from its LeagueProximity component, so that
		/// component must be attached to every league.
		/// </summary>
		public override void EnsureCorrect() {
			if (Game.PlayerCharacter != null && Game.PlayerCharacter.GetLeague() != null) {
				VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter.GetLeague().Get<LeagueProximity>().NearbySystemList);
			}
		}

		/// <summary>
		/// The event carries the changed nearby systems. Only events for the player's current
		/// league count, and a null league on either side never matches the null check before it.
		/// </summary>
		public void HandleEvent(Entity entity, NearbySystemsOfLeagueChangedEventArgs eventArgs) {
			if (Game.PlayerCharacter != null && Game.PlayerCharacter.GetLeague() == eventArgs.League) {
				VisibilityDom.EnsureAwarenessOf(eventArgs.NearbySystems);
			}
		}

		public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs) {
			EnsureCorrect();
		}

	}
}

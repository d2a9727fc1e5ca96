/*
 * Keeps the player aware of their own faction. The rule subscribes to player character changes,
 * and each change or EnsureCorrect call makes the current player character aware of its faction.
 * Nothing happens while there is no player character.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {
	/// <summary>
	/// The player should always be aware of their faction.
	/// </summary>
	internal class PlayerAwareOfOwnFaction : VisibilityRule, IEntityEventSubscriber<PlayerCharacterChangedEventArgs> {

		public PlayerAwareOfOwnFaction(Game game) : base(game) {
			CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
		}

		public override void EnsureCorrect() {
			if (Game.PlayerCharacter != null) {
				VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter.GetFaction());
			}
		}
		
		public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs) {
			EnsureCorrect();
		}

	}
}

/*
 * Applies the Energetic flag to the player character when the trait is chosen.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using Flags;
	using StarDynasties.Engine;

	internal class EnergeticStartingTrait : StartingTrait {
		public EnergeticStartingTrait() : base("StartingTrait.Energetic", 2, new[] { "StartingTrait.Lazy" }) {
		}

		public override void Apply(Game game) {
			var flag = EnergeticFlag.Get(game, game.PlayerCharacter);

			game.PlayerCharacter.Get<EntityFlags>().AddFlag(flag.Name, flag);

			// The flag is added first, so the points are zeroed and the reset trigger's pre-tick
			// step runs with the new effect already on the character.
			game.PlayerCharacter.SetActionPoints(0);
			game.PlayerCharacter.Get<ResetActionPointsTrigger>().PreTickEvent();
		}
	}
}

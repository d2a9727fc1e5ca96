/*
 * Applies the Lazy starting trait to the player character. It adds a Lazy flag, zeroes the
 * character's action points, then runs the reset trigger's pre-tick step.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class LazyStartingTrait : StartingTrait {
        public LazyStartingTrait()
            : base("StartingTrait.Lazy", -2, "StartingTrait.Energetic") {}

        public override void Apply(Game game) {
            LazyFlag flag = LazyFlag.Get(game, game.PlayerCharacter);

            // The flag is stored under its own Name, and this must happen before the trigger runs
            // so that the trigger step sees the flag.
            game.PlayerCharacter.Get<EntityFlags>().AddFlag(flag.Name, flag);
            // Action points are set to 0 before the trigger step, so the trigger starts from zero.
            game.PlayerCharacter.SetActionPoints(0);

            game.PlayerCharacter.Get<ResetActionPointsTrigger>().PreTickEvent();
        }
    }
}

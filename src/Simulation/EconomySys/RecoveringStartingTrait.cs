/*
 * A starting trait that sets the player's home system to infrastructure level 2 when applied, and
 * excludes its counterpart, PowerhouseStartingTrait.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class RecoveringStartingTrait : StartingTrait
    {
        public RecoveringStartingTrait() : base("Economy.RecoveringStartingTrait", -2)
        {
            AddIncompatibleType(typeof(PowerhouseStartingTrait));
        }

        public override void Apply(Game game)
        {
            game.PlayerHouse.HomeSystem.Get<StarEconomy>().SetInfrastructureLevel(2);
        }
    }
}

/*
 * A starting trait that sets the player's home system to infrastructure level 10 when applied, and
 * cannot be combined with RecoveringStartingTrait.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class PowerhouseStartingTrait : StartingTrait
    {
        public PowerhouseStartingTrait() : base("Economy.PowerhouseStartingTrait", 3)
        {
            AddIncompatibleType(typeof(RecoveringStartingTrait));
        }

        public override void Apply(Game game)
        {
            game.PlayerHouse.HomeSystem.Get<StarEconomy>().SetInfrastructureLevel(10);
        }
    }
}

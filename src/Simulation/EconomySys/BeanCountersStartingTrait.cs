/*
 * Player starting trait that, when applied, puts the BeanCounters flag on the player house under
 * the flag's name. It is declared incompatible with the Spendthrifts trait, which declares the
 * reverse.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class BeanCountersStartingTrait : StartingTrait
    {
        public BeanCountersStartingTrait() : base("Economy.BeanCounters.StartingTrait", 5)
        {
            AddIncompatibleType(typeof(SpendthriftsStartingTrait));
        }

        public override void Apply(Game game)
        {
            var flags = game.PlayerHouse.Get<Flags.EntityFlags>();
            var flag = BeanCountersStartingTraitFlag.Get(game, game.PlayerHouse);
            flags.AddFlag(flag.Name, flag);
        }
    }
}

/*
 * Player starting trait that, when applied, puts the Spendthrifts flag on the player house, keyed
 * by the flag's name. It cannot be combined with the BeanCounters trait.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class SpendthriftsStartingTrait : StartingTrait
    {
        public SpendthriftsStartingTrait() : base("Economy.Spendthrifts.StartingTrait", -5)
        {
            AddIncompatibleType(typeof(BeanCountersStartingTrait));
        }

        public override void Apply(Game game)
        {
            var flags = game.PlayerHouse.Get<Flags.EntityFlags>();
            var flag = SpendthriftsStartingTraitFlag.Get(game, game.PlayerHouse);
            flags.AddFlag(flag.Name, flag);
        }
    }
}

/*
 * Gives the player's house the historical-cruelty flag when applied, and marks this trait as
 * unable to be combined with the historical-altruism starting trait.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
	class HistoricalCrueltyStartingTrait : StartingTrait
	{
		public HistoricalCrueltyStartingTrait()
			: base("Opinion.HistoricalCruelty.StartingTrait", -5)
		{
			AddIncompatibleType(typeof(HistoricalAltruismStartingTrait));
		}

		public override void Apply(Game game)
		{
			var flags = game.PlayerHouse.Get<EntityFlags>();
			IEntityFlag cruelFlag = HistoricalCrueltyStartingTraitFlag.Get(game, game.PlayerHouse);
			// The flag is stored under its own Name, so the key always matches the flag's
			// configured name.
			flags.AddFlag(cruelFlag.Name, cruelFlag);
		}

	}
}

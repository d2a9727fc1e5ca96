/*
 * Defines the difficulty flag for the player house and the easy and hard adjustment amounts. Get
 * obtains an instance through the base class's Get with a factory, binds it to the game's player
 * house, and attaches four effects: opinion, economy, military and effectiveness.
 */
#region

using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty
{
	internal class DifficultyFlag : EntityFlagBase
	{
		public static DifficultyFlag Get(Game game)
		{
			var flag = Get<DifficultyFlag>(() => new DifficultyFlag(), 128);
			// The flag is bound to the player house before any effect is added, and each effect is
			// also built for that same house.
			flag.InitializeEntityFlagBase(game, game.PlayerHouse);
			flag.AddFlagEffect(OpinionDifficultyFlagEffect.Get(game, game.PlayerHouse));
			flag.AddFlagEffect(EconomyDifficultyFlagEffect.Get(game, game.PlayerHouse));
			flag.AddFlagEffect(MilitaryDifficultyFlagEfect.Get(game, game.PlayerHouse));
			flag.AddFlagEffect(EffectivenessDifficultyFlagEffect.Get(game, game.PlayerHouse));
			return flag;
		}

		public const string FlagName = "DifficultyFlag";

		public const float EasyMilitaryBonus = 20f;
		public const float EasyEconomyBonus = 20f;
		public const float EasyOpinionBonus = 10f;

		public const float EasyEffectivenessBonus = 20f;

		/// <summary>
		/// The hard penalties are the easy bonuses with the sign flipped, except effectiveness,
		/// which has an easy bonus but no hard penalty.
		/// </summary>
		public const float HardMilitaryPenalty = -20f;
		public const float HardEconomyPenalty = -20f;
		public const float HardOpinionPenalty = -10f;

		private static readonly Config OpinionFlagConfig = new Config(FlagName, null, null, null, null, null, 2000, false, false);

		/// <summary>
		/// Every DifficultyFlag returns this one shared static config.
		/// </summary>
		protected override Config FlagConfig
		{
			get { return OpinionFlagConfig; }
		}

		protected DifficultyFlag()
		{
		}
	}
}

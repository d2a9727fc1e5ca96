/*
 * Mirrors the tactical tradition trait with a negative effect: applying it gives the player's
 * house a flag whose fleet strength multiplier effect has an amount of -20. The static constructor
 * adds the effect config to Parameters under its name, and C# runs it before Get, which creates
 * the effect by that name. Each of the two traits names the other as incompatible.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military {
	internal class TacticallyPigheadedStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType {
		private static readonly EntityFlagBase.Config FixedFlagConfig = new EntityFlagBase.Config("Military.TacticallyPigheaded.StartingFlag",
			null, null, "Military.TacticallyPigheaded.Description",
			Parameters.GetString("TacticallyPigheadedStartingTraitFlag.Title"), new SimpleImageRef("icon_military_revised", ColorLibrary.Negative), 2000);
		/// <summary>
		/// The config name differs from the tradition trait's, so the two effects register under
		/// separate names even though they share the effect type.
		/// </summary>
		private static readonly FleetStrengthMultiplierFromLeadingHouseFlagEffect.EffectConfig EffectConfig = new FleetStrengthMultiplierFromLeadingHouseFlagEffect.EffectConfig(
			"TacticallyPigheadedBonus", Parameters.GetString("TacticallyPigheadedStartingTraitFlag.Title"), -20);

		static TacticallyPigheadedStartingTraitFlag() {
			Parameters.Add(EffectConfig.ConfigName, EffectConfig);
		}

		public static TacticallyPigheadedStartingTraitFlag Get(Game game, House house) {
			var newFlag = DisposablePooledObject.Get(() => new TacticallyPigheadedStartingTraitFlag(), 128);
			newFlag.InitializeEffectivenessFlag(game, house);
			// The flag is initialized for the house first; then it gets its single effect, which
			// is bound to the same house.
			newFlag.AddFlagEffect(FleetStrengthMultiplierFromLeadingHouseFlagEffect.Get(game, EffectConfig.ConfigName, house));
			return newFlag;
		}

		protected override EntityFlagBase.Config FlagConfig => FixedFlagConfig;

		private TacticallyPigheadedStartingTraitFlag() { }
	}

	internal class TacticallyPigheadedStartingTrait : StartingTrait	{
		public TacticallyPigheadedStartingTrait() : base("Military.TacticallyPigheaded.StartingTrait", -5)	{
			AddIncompatibleType(typeof(TacticalTraditionStartingTrait));
		}

		public override void Apply(Game game)	{
			EntityFlags playerHouseFlags = game.PlayerHouse.Get<EntityFlags>();
			IEntityFlag newFlag = TacticallyPigheadedStartingTraitFlag.Get(game, game.PlayerHouse);
			// Stored under the flag's Name, the same way as for the tradition trait.
			playerHouseFlags.AddFlag(newFlag.Name, newFlag);
		}
	}
}

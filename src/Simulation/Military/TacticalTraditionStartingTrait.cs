/*
 * A starting trait that, when applied, gives the player's house a flag carrying a fleet strength
 * multiplier effect with an amount of 20, together with that flag type. The static constructor
 * registers the effect config with Parameters under its name. Get then creates the effect by that
 * same name. Because the class has a static constructor, C# runs it before Get's body executes, so
 * the registration is always in place first. The trait names the tactically pigheaded trait as
 * incompatible.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military {
	internal class TacticalTraditionStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType {
		private static readonly EntityFlagBase.Config FixedFlagConfig = new EntityFlagBase.Config("Military.TacticalTradition.StartingFlag",
			null, null, "Military.TacticalTradition.Description",
			Parameters.GetString("TacticalTraditionStartingTraitFlag.Title"), new SimpleImageRef("icon_military_revised", ColorLibrary.Positive), 2000);
		private static readonly FleetStrengthMultiplierFromLeadingHouseFlagEffect.EffectConfig EffectConfig = new FleetStrengthMultiplierFromLeadingHouseFlagEffect.EffectConfig(
			"TacticalTraditionBonus", Parameters.GetString("TacticalTraditionStartingTraitFlag.Title"), 20);

		static TacticalTraditionStartingTraitFlag() {
			Parameters.Add(EffectConfig.ConfigName, EffectConfig);
		}

		public static TacticalTraditionStartingTraitFlag Get(Game game, House house) {
			var newFlag = DisposablePooledObject.Get(() => new TacticalTraditionStartingTraitFlag(), 128);
			newFlag.InitializeEffectivenessFlag(game, house);
			// The effect is bound to the same house the flag was initialized for.
			newFlag.AddFlagEffect(FleetStrengthMultiplierFromLeadingHouseFlagEffect.Get(game, EffectConfig.ConfigName, house));
			return newFlag;
		}

		protected override EntityFlagBase.Config FlagConfig => FixedFlagConfig;

		private TacticalTraditionStartingTraitFlag() { }
	}

	internal class TacticalTraditionStartingTrait : StartingTrait {
		public TacticalTraditionStartingTrait() : base("Military.TacticalTradition.StartingTrait", 5)	{
			AddIncompatibleType(typeof(TacticallyPigheadedStartingTrait));
		}

		public override void Apply(Game game)	{
			EntityFlags playerHouseFlags = game.PlayerHouse.Get<EntityFlags>();
			IEntityFlag newFlag = TacticalTraditionStartingTraitFlag.Get(game, game.PlayerHouse);
			// The flag is stored in the house's flag collection under its own Name.
			playerHouseFlags.AddFlag(newFlag.Name, newFlag);
		}
	}
}

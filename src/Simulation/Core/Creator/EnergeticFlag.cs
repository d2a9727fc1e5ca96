/*
 * Builds the Energetic flag for a character, carrying one action point effect of 2 per turn. The
 * static constructor builds the flag and effect configs once and registers the effect config in
 * Parameters under its name. Get then initializes the flag and adds an effect bound to that fixed
 * config object.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Configuration;
	using Core;
	using Flags;
	using StarDynasties.Engine;
	using Text;
	using UI;

	internal class EnergeticFlag : EntityFlagBase, IAutomaticallyInitializedType {
		private static readonly Config FixedConfig;
		private static readonly ActionPointsModifierFlagEffectOnCharacter.EffectConfig FixedEffectConfig;

		static EnergeticFlag() {
			FixedConfig = new Config("Energetic", null, null, "Energetic.Description", "Energetic", new SimpleImageRef("traitcharming", ColorLibrary.Yellow), 2000);
			FixedEffectConfig = new ActionPointsModifierFlagEffectOnCharacter.EffectConfig("Energetic.APModifier", "Energetic", 2f);
			Parameters.Add(FixedEffectConfig.ConfigName, FixedEffectConfig);
		}

		public static EnergeticFlag Get(Game game, Character character) {
			var flag = Get<EnergeticFlag>(() => new EnergeticFlag());
			flag.InitializeEntityFlagBase(game, null);
			flag.AddFlagEffect(ActionPointsModifierFlagEffectOnCharacter.Get(game, FixedEffectConfig, character));
			return flag;
		}

		protected override Config FlagConfig => FixedConfig;

		private EnergeticFlag() {
		}
	}
}

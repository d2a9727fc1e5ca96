/*
 * Gives a character a flat action point change per turn, taken from the config's Amount. Each Get
 * takes an instance from the base Get, passing a factory for new ones. It then binds that instance
 * to a game, a character and a config, given either by registered name or as an object.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using Flags;
	using StarDynasties.Engine;
	using Text;

	internal class ActionPointsModifierFlagEffectOnCharacter : SimpleFlagEffect<Character, ActionPointsModifierFlagEffectOnCharacter.EffectConfig> {
		public static ActionPointsModifierFlagEffectOnCharacter Get(Game game, string configName, Character character) {
			var effect = Get<ActionPointsModifierFlagEffectOnCharacter>(() => new ActionPointsModifierFlagEffectOnCharacter());
			effect.InitializeSimpleFlagEffect(game, configName, character);
			return effect;
		}

		public static ActionPointsModifierFlagEffectOnCharacter Get(Game game, EffectConfig config, Character character) {
			var effect = Get<ActionPointsModifierFlagEffectOnCharacter>(() => new ActionPointsModifierFlagEffectOnCharacter());
			effect.InitializeSimpleFlagEffect(game, config, character);
			return effect;
		}

		protected ActionPointsModifierFlagEffectOnCharacter() {
		}

		public virtual float GetAmount() {
			return Config.Amount;
		}

		public virtual IPersistableTextAppendable GetReportRow() {
			// Prepares the config before GetAmount reads Config.Amount, then wraps that amount as
			// a reason row for reports.
			PrepConfig();
			return GetReasonAmount(GetAmount());
		}

		public class EffectConfig : SimpleFlagEffectConfigWithAmount {
			/// <summary>
			/// The fixed template shows Amount followed by AP per turn, so an Amount of 2 reads as
			/// 2 AP per turn.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName, "<av>{Amount}</av> AP per turn", reasonScript, amount) {
			}
		}
	}
}

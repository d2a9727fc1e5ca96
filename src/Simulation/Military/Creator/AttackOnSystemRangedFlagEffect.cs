/*
 * A pooled flag effect on a star system that raises fleet strength by a configured percentage over
 * a range, plus the modifier that applies it. Both Get overloads take an instance from a pool and
 * initialize it, either resolving the config by name or taking it directly.
 * GetFleetStrengthModifier then wraps the effect's game, config and entity in a
 * FleetStrengthModifier. That modifier saves only the config name and the star system, and
 * Initialize rebuilds the rest from them after loading.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AttackOnSystemRangedFlagEffect : SimpleRangedFlagEffect<AttackOnSystemRangedFlagEffect.EffectConfig> {
		public static AttackOnSystemRangedFlagEffect Get(Game game, string configName, StarSystem starSystem) {
			var newFlag = DisposablePooledObject.Get(() => new AttackOnSystemRangedFlagEffect(), 128);
			newFlag.InitializeSimpleFlagEffect(game, configName, starSystem);
			return newFlag;
		}

		public static AttackOnSystemRangedFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)	{
			var newFlag = DisposablePooledObject.Get(() => new AttackOnSystemRangedFlagEffect(), 128);
			newFlag.InitializeSimpleFlagEffect(game, config, starSystem);
			return newFlag;
		}

		private AttackOnSystemRangedFlagEffect() { }

		/// <summary>
		/// A new modifier is allocated on every call, and it holds the config object itself rather
		/// than looking it up by name.
		/// </summary>
		public IFleetStrengthModifier GetFleetStrengthModifier() {
			return new FleetStrengthModifier(Game, Config, Entity);
		}

		public class EffectConfig : SimpleRangedFlagEffectConfigWithAmount
		{
			public EffectConfig(string configName, string reasonScript, float amount, int range) : base(configName,
				Parameters.GetString("Military.AttackOnSystemRangedFlagEffect.FlagScript"),
				Parameters.GetString("Military.AttackOnSystemRangedFlagEffect.FlagScript.Short"), reasonScript, amount, range) { }
		}

		public class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable, IPersistable, IInitializable, IDynamicFleetStrengthModifier {
			/// <summary>
			/// Only ConfigName and StarSystem are saved; Config and Game are restored by
			/// Initialize.
			/// </summary>
			[PersistableField] private string ConfigName;
			[PersistableField] private StarSystem StarSystem;
			private EffectConfig Config;
			private Game Game;

			/// <summary>
			/// Amount is a whole-number percentage, so an Amount of 15 gives a Bonus of 0.15.
			/// </summary>
			public float Bonus => Config.Amount / 100f;

			public LazyText Description => Game.GetText("Military.AttackOnSystemRangedFlagEffect.FleetModifier.Description", "Range", Config.Range,
				"System", StarSystem, "Reason", Game.ParsingManager.AppendParsedText(Config.ReasonScript, "StarSystem", StarSystem));

			public void AppendTo(LazyText text, TextContext context) {
				// Turns the bonus back into a percentage with no decimals: a Bonus of 0.15 prints
				// as 15.
				Game.ParsingManager.AppendParsedTextByKey("Military.AttackOnSystemRangedFlagEffect.FleetModifier", "Amount", (Bonus * 100).ToString("n0"),
					"Range", Config.Range, "System", StarSystem, text);
			}

			public FleetStrengthModifier(Game game, EffectConfig config, StarSystem starSystem) {
				Game = game;
				Config = config;
				StarSystem = starSystem;
				ConfigName = config.ConfigName;
			}

			public void Initialize(Game game) {
				Game = game;
				// Looks the config up again by its saved name; the as cast yields null if that
				// name maps to a config of another type.
				Config = Parameters.GetConfig(ConfigName) as EffectConfig;
			}
		}
	}
}

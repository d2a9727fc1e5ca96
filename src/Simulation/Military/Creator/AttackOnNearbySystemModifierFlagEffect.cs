/*
 * A flag effect on a star system that grants a percentage bonus to allied attacks on nearby
 * systems, with the amount and reason taken from its config. Get takes an instance from a pool and
 * initializes it. GetFleetStrengthModifier turns the flag into a FleetStrengthModifier holding the
 * game, config and system. That modifier persists only the config name and the system. After
 * loading, Initialize must restore the game and config before Bonus, Description or AppendTo are
 * used.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AttackOnNearbySystemModifierFlagEffect : SimpleFlagEffect<StarSystem, AttackOnNearbySystemModifierFlagEffect.AttackOnNearbySystemModifierFlagEffectConfig> {
		public static AttackOnNearbySystemModifierFlagEffect Get(Game game, AttackOnNearbySystemModifierFlagEffectConfig config, StarSystem starSystem) {
			// Instances come from a pool, so their state is set by InitializeSimpleFlagEffect on
			// each Get.
			var flag = DisposablePooledObject.Get(() => new AttackOnNearbySystemModifierFlagEffect(), 128);
			flag.InitializeSimpleFlagEffect(game, config, starSystem);
			return flag;
		}

		public float AmountInPercent => Config.AmountInPercent;

		public class AttackOnNearbySystemModifierFlagEffectConfig : SimpleFlagEffectConfig {
			public float AmountInPercent { get; private set; }

			public AttackOnNearbySystemModifierFlagEffectConfig(string reasonScript,float amountInPercent) : base("Military.AttackOnNearbySystemModifierFlagEffectConfig", "<av>{Amount}%</av> to allied attacks on nearby systems", reasonScript) {
				AmountInPercent = amountInPercent;
			}
		}

		public override void Populate(Dictionary<string, object> textDictionary) {
			base.Populate(textDictionary);
			// Fills the {Amount} placeholder in the config's description text.
			textDictionary["Amount"] = Config.AmountInPercent;
		}

		public IFleetStrengthModifier GetFleetStrengthModifier() {
			return new FleetStrengthModifier(Game, Config, Entity);
		}

		public class FleetStrengthModifier : IFleetStrengthModifier, IInitializable, IDynamicFleetStrengthModifier {
			[PersistableField]
			private string ConfigName;

			private AttackOnNearbySystemModifierFlagEffectConfig Config;

			[PersistableField]
			private StarSystem StarSystem;

			private Game Game;

			/// <summary>
			/// The config amount is in percent, so 15 gives a Bonus of 0.15.
			/// </summary>
			public float Bonus => Config.AmountInPercent / 100f;

			public LazyText Description {
				get {
					// The config's reason script is parsed with this system bound as StarSystem
					// and wrapped in parentheses after the base text.
					var retVal = LazyText.Get("Bonus to attacks on systems nearby to ",StarSystem," (");
					Game.ParsingManager.AppendParsedText(Config.ReasonScript,"StarSystem",StarSystem,retVal);
					retVal.Append(")");
					return retVal;
				}
			}

			public void AppendTo(LazyText text, TextContext context) {
				// Converts back to percent for display, so a Bonus of 0.15 appends +15 Strength.
				text.AppendColorCodedSigned(Bonus * 100).Append(" Strength (Attacking from ", StarSystem, ")");
			}

			public FleetStrengthModifier(Game game, AttackOnNearbySystemModifierFlagEffectConfig config, StarSystem starSystem) {
				Game = game;
				Config = config;
				StarSystem = starSystem;
				// Only the name is persisted; Initialize recovers the config object from it.
				ConfigName = config.ConfigName;
			}

			public void Initialize(Game game) {
				Game = game;
				// The as cast leaves Config null if the name resolves to a different config type.
				Config = Parameters.GetConfig(ConfigName) as AttackOnNearbySystemModifierFlagEffectConfig;
			}
		}
	}
}

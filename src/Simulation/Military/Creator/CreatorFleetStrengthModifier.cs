/*
 * A fleet strength modifier whose bonus and description come from a config looked up by name; only
 * the name is persisted. The constructor and Initialize both resolve the name through
 * Parameters.GetConfig. A missing or differently typed config falls back to a shared zero-bonus
 * default described as Unknown.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class CreatorFleetStrengthModifier : IFleetStrengthModifier, IInitializable {
		private static ModifierConfig DefaultConfig = new ModifierConfig(0f,"Unknown");

		private ModifierConfig Config;

		[PersistableField]
		private string ConfigName;

		public float Bonus => Config.Bonus;

		public LazyText Description => LazyText.Get(Config.DescriptionScript);

		public CreatorFleetStrengthModifier(string configName) {
			ConfigName = configName;
			// Resolves the config at once, so a newly built modifier has values before any load.
			Initialize(null);
		}

		public void Initialize(Game game) {
			Config = Parameters.GetConfig(ConfigName) as ModifierConfig;
			if (Config == null) {
				Config = DefaultConfig;
			}
		}

		public void AppendTo(LazyText text,TextContext context) {
			// Bonus is a fraction, so 0.25 appends +25 Strength followed by the description in
			// parentheses.
			text.AppendColorCodedSigned(Bonus * 100).Append(" Strength (", Config.DescriptionScript, ")");
		}

		public class ModifierConfig {
			public readonly string DescriptionScript;

			public readonly float Bonus;

			public ModifierConfig(float bonus, string descriptionScript) {
				Bonus = bonus;
				DescriptionScript = descriptionScript;
			}
		}
	}
}

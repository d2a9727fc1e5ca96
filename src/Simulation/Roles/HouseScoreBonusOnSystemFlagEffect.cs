/*
 * A pooled flag effect bound to a star system that grants a score bonus in one HouseRole. It can
 * be built from a config name or straight from an EffectConfig, both through the SimpleFlagEffect
 * base initializer, and callers read the bonus for a role through GetAmount.
 */
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class HouseScoreBonusOnSystemFlagEffect
		: Simulation.Flags.SimpleFlagEffect<StarSystem, HouseScoreBonusOnSystemFlagEffect.EffectConfig>
	{
		public static HouseScoreBonusOnSystemFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			var p = Get<HouseScoreBonusOnSystemFlagEffect> (() => new HouseScoreBonusOnSystemFlagEffect (), 128);
			p.InitializeSimpleFlagEffect (game, configName, starSystem);
			return p;
		}

		public static HouseScoreBonusOnSystemFlagEffect Get(Game game,
			HouseScoreBonusOnSystemFlagEffect.EffectConfig config, StarSystem starSystem)
		{
			var p = Get<HouseScoreBonusOnSystemFlagEffect> (() => new HouseScoreBonusOnSystemFlagEffect (), 128);
			p.InitializeSimpleFlagEffect (game, config, starSystem);
			return p;
		}

		protected HouseScoreBonusOnSystemFlagEffect()
			: base ()
		{}

		public virtual float GetAmount(HouseRole role)
		{
			// Only the configured role gets the amount: with Amount 10, asking for that role
			// returns 10 and asking for any other returns 0.
			if (Config.Role == role)
				return Config.Amount;
			return 0f;
		}

		public class EffectConfig
			: SimpleFlagEffectConfigWithAmount
		{
			public HouseRole Role { get; private set; }

			public EffectConfig(string configName, string reasonScript, float amount, HouseRole role)
				: base (configName, "<av>{Amount}</av> to {Role} score of {houseOf(StarSystem)}", reasonScript, amount)
			{
				Role = role;
			}

			#region implemented abstract members of SimpleFlagEffectConfig

			public override void Populate (Dictionary<string, object> textDictionary)
			{
				base.Populate (textDictionary);
				// Role is added after the base entries so the {Role} placeholder in the
				// description template can resolve.
				textDictionary ["Role"] = Role;
			}

			#endregion
		}
	}
}

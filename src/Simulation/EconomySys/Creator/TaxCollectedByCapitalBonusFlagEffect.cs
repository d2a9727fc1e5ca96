/*
 * Pooled star-system flag effect with an amount and no add or remove hooks of its own. Besides the
 * pooled Get, it offers GetReportRow, which turns the configured amount into a reason-and-amount
 * text row.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class TaxCollectedByCapitalBonusFlagEffect : SimpleFlagEffect<StarSystem, TaxCollectedByCapitalBonusFlagEffect.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// Both reason scripts come from fixed parameters; the caller supplies the config name,
			/// its own reason script and the amount.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName, Parameters.GetString("Economy.TaxCollectedByCapitalBonusFlagEffect.ReasonScript", true), Parameters.GetString("Economy.TaxCollectedByCapitalBonusFlagEffect.ReasonScript.Short", true), reasonScript, amount)
			{
			}
		}

		public static TaxCollectedByCapitalBonusFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			TaxCollectedByCapitalBonusFlagEffect taxCollectedByCapitalBonusFlagEffect = DisposablePooledObject.Get(() => new TaxCollectedByCapitalBonusFlagEffect());
			taxCollectedByCapitalBonusFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return taxCollectedByCapitalBonusFlagEffect;
		}

		private TaxCollectedByCapitalBonusFlagEffect()
		{
		}

		public virtual IPersistableTextAppendable GetReportRow()
		{
			// PrepConfig runs before Config.Amount is read; GetReasonAmount then formats that
			// amount into the row, with false as its second argument.
			PrepConfig();
			return this.GetReasonAmount(Config.Amount, false);
		}
	}
}

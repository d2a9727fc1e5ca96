/*
 * Pooled flag effect that raises a populated star system's infrastructure level by its configured
 * amount when added, and lowers it by the same rounded amount when removed. Its config takes a
 * single flag script from parameters along with the caller's name, reason script and amount.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	[ModifyInNextMajorRelease]
	internal class InfrastructureBonusFlagEffect : SimpleFlagEffect<StarSystem, InfrastructureBonusFlagEffect.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName, Parameters.GetString("Economy.InfrastructureBonusFlagEffect.FlagScript", true), reasonScript, amount)
			{
			}
		}

		public static InfrastructureBonusFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			InfrastructureBonusFlagEffect infrastructureBonusFlagEffect = DisposablePooledObject.Get(() => new InfrastructureBonusFlagEffect());
			infrastructureBonusFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return infrastructureBonusFlagEffect;
		}

		private InfrastructureBonusFlagEffect()
		{
		}

		public override void Added()
		{
			StarSystem starSystem = Entity;
			if (starSystem != null && starSystem.IsPopulated())
			{
				// The amount is rounded to an integer, e.g. 2.6 becomes 3. Math.Round defaults to
				// banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
				starSystem.Get<Engine.EconomySys.StarEconomy>().AddInfrastructureLevel((int)Math.Round(Config.Amount));
			}
		}

		public override void Removed()
		{
			StarSystem starSystem = Entity;
			// Removal subtracts the same rounded value. The level only returns to where it was if
			// the system is populated at both the add and the remove.
			if (starSystem != null && starSystem.IsPopulated())
			{
				starSystem.Get<Engine.EconomySys.StarEconomy>().AddInfrastructureLevel(-1 * (int)Math.Round(Config.Amount));
			}
		}
	}
}

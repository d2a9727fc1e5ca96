/*
 * Editor node that produces the base wealth effect as a simple modifier. The node's TextKey names
 * the config, both when GetConfig builds one from a reason script and amount and when Get fetches
 * an effect for a system.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class BaseWealthGeneratedFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, BaseWealthGeneratedFlagEffect, BaseWealthGeneratedFlagEffect.EffectConfig>
	{
		public BaseWealthGeneratedFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
		}

		protected override BaseWealthGeneratedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new BaseWealthGeneratedFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return BaseWealthGeneratedFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}

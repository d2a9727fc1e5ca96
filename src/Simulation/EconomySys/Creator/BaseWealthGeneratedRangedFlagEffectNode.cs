/*
 * Editor node for the ranged base wealth effect as a simple modifier. The node's TextKey names the
 * config, and GetConfig passes the caller's reason script, amount and range through unchanged.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class BaseWealthGeneratedRangedFlagEffectNode : SimpleRangedFlagEffectWithAmountNode<BaseWealthGeneratedRangedFlagEffect, BaseWealthGeneratedRangedFlagEffect.EffectConfig>
	{
		public BaseWealthGeneratedRangedFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
		}

		protected override BaseWealthGeneratedRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			return new BaseWealthGeneratedRangedFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, range);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return BaseWealthGeneratedRangedFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}

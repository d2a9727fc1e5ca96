/*
 * Links a flag definition to the house healing effect. GetConfig names its EffectConfig by the
 * node's TextKey, and Get creates the house effect under that same TextKey, keeping the effect and
 * its config on one name.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetWellProbFlagEffectOnHouseNode :
		SimpleFlagEffectWithAmountNode<House, GetWellProbFlagEffectOnHouse, GetWellProbFlagEffectOnHouse.EffectConfig>
	{
		protected override GetWellProbFlagEffectOnHouse.EffectConfig
		GetConfig(string reasonDescriptionScript, float amount)
		{
			return new GetWellProbFlagEffectOnHouse.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect
		Get(House house)
		{
			return GetWellProbFlagEffectOnHouse.Get(Game, TextKey, house);
		}
	}
}

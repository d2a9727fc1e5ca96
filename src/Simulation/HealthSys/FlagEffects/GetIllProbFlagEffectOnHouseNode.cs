/*
 * Links a flag definition to the house get-ill effect. GetConfig builds an EffectConfig named by
 * the node's TextKey, and Get creates the house effect under that same TextKey, so both sides
 * refer to one config name.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetIllProbFlagEffectOnHouseNode :
		SimpleFlagEffectWithAmountNode<House, GetIllProbFlagEffectOnHouse, GetIllProbFlagEffectOnHouse.EffectConfig>
	{
		protected override GetIllProbFlagEffectOnHouse.EffectConfig
		GetConfig(string reasonDescriptionScript, float amount)
		{
			return new GetIllProbFlagEffectOnHouse.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect
		Get(House house)
		{
			return GetIllProbFlagEffectOnHouse.Get(Game, TextKey, house);
		}
	}
}

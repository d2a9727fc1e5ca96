/*
 * Links a flag definition to the character get-ill effect. GetConfig wraps a reason script and
 * amount in an EffectConfig named by the node's TextKey, and Get builds the effect from that same
 * TextKey as its config name, so the effect and the config this node produced share one key.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetIllProbFlagEffectOnCharacterNode :
		SimpleFlagEffectWithAmountNode<Character, GetIllProbFlagEffectOnCharacter, GetIllProbFlagEffectOnCharacter.EffectConfig>
	{
		protected override GetIllProbFlagEffectOnCharacter.EffectConfig
		GetConfig(string reasonDescriptionScript, float amount)
		{
			return new GetIllProbFlagEffectOnCharacter.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect
		Get(Character character)
		{
			return GetIllProbFlagEffectOnCharacter.Get(Game, TextKey, character);
		}
	}
}

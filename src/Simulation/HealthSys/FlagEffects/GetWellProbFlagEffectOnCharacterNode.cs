/*
 * Links a flag definition to the character healing effect. GetConfig wraps the reason script and
 * amount in an EffectConfig named by the node's TextKey, and Get builds the effect under that same
 * TextKey, so both refer to the config this node produced.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetWellProbFlagEffectOnCharacterNode :
		SimpleFlagEffectWithAmountNode<Character, GetWellProbFlagEffectOnCharacter, GetWellProbFlagEffectOnCharacter.EffectConfig>
	{
		protected override GetWellProbFlagEffectOnCharacter.EffectConfig
		GetConfig(string reasonDescriptionScript, float amount)
		{
			return new GetWellProbFlagEffectOnCharacter.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect
		Get(Character character)
		{
			return GetWellProbFlagEffectOnCharacter.Get(Game, TextKey, character);
		}
	}
}

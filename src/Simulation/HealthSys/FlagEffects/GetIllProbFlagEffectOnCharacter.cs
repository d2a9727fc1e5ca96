/*
 * Flag effect that gives a Character a per-turn chance of getting ill, held as the Amount of its
 * EffectConfig. Either Get overload obtains an instance through the pooled-object helper, then
 * binds it to the character, by config name or by a ready config object.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetIllProbFlagEffectOnCharacter :
		SimpleFlagEffect<Character, GetIllProbFlagEffectOnCharacter.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// The description template embeds {Amount}, so the shown percentage is the configured
			/// amount and no separate text is needed.
			/// </summary>
			public
			EffectConfig(string configName, string reasonScript, float amount) : base(configName, "<av>{Amount}%</av> Probability Getting Ill Each Turn", reasonScript, amount)
			{
			}
		}

		public static GetIllProbFlagEffectOnCharacter
		Get(Game game, string configName, Character character)
		{
			GetIllProbFlagEffectOnCharacter retVal = DisposablePooledObject.Get(
				() => {
					return new GetIllProbFlagEffectOnCharacter();
				});
			retVal.InitializeSimpleFlagEffect(game, configName, character);
			return retVal;
		}

		/// <summary>
		/// Works like the name-based overload but binds a config object directly instead of naming
		/// one.
		/// </summary>
		public static GetIllProbFlagEffectOnCharacter
		Get(Game game, GetIllProbFlagEffectOnCharacter.EffectConfig config, Character character)
		{
			GetIllProbFlagEffectOnCharacter retVal = DisposablePooledObject.Get(
				() => {
					return new GetIllProbFlagEffectOnCharacter();
				});
			retVal.InitializeSimpleFlagEffect(game, config, character);
			return retVal;
		}

		/// <summary>
		/// Protected, together with the virtual GetAmount, so subclasses can derive from this
		/// effect and compute the amount instead of reading the fixed config value.
		/// </summary>
		protected
		GetIllProbFlagEffectOnCharacter()
		{
		}

		public virtual float
		GetAmount()
		{
			return Config.Amount;
		}
	}
}

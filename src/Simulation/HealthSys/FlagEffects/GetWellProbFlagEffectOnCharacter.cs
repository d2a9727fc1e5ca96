/*
 * Flag effect that gives a Character a per-turn chance of being healed, held as the Amount of its
 * EffectConfig. Either Get overload obtains an instance through the pooled-object helper and binds
 * it to the character, by config name or by a ready config object.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetWellProbFlagEffectOnCharacter :
		SimpleFlagEffect<Character, GetWellProbFlagEffectOnCharacter.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// The {Amount} placeholder puts the configured amount into the shown percentage.
			/// </summary>
			public
			EffectConfig(string configName, string reasonScript, float amount) : base(configName, "<av>{Amount}%</av> Probability Being Healed Each Turn", reasonScript, amount)
			{
			}
		}

		public static GetWellProbFlagEffectOnCharacter
		Get(Game game, string configName, Character character)
		{
			GetWellProbFlagEffectOnCharacter retVal = DisposablePooledObject.Get(
				() => {
					return new GetWellProbFlagEffectOnCharacter();
				});
			retVal.InitializeSimpleFlagEffect(game, configName, character);
			return retVal;
		}

		/// <summary>
		/// Same as the name-based overload, except the config object is passed in rather than
		/// named.
		/// </summary>
		public static GetWellProbFlagEffectOnCharacter
		Get(Game game, GetWellProbFlagEffectOnCharacter.EffectConfig config, Character character)
		{
			GetWellProbFlagEffectOnCharacter retVal = DisposablePooledObject.Get(
				() => {
					return new GetWellProbFlagEffectOnCharacter();
				});
			retVal.InitializeSimpleFlagEffect(game, config, character);
			return retVal;
		}

		/// <summary>
		/// Protected, with the virtual GetAmount below, so a subclass can supply a computed healing
		/// chance in place of the config's fixed Amount.
		/// </summary>
		protected
		GetWellProbFlagEffectOnCharacter()
		{
		}

		public virtual float
		GetAmount()
		{
			return Config.Amount;
		}
	}
}

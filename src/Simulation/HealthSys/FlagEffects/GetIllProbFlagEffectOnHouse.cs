/*
 * Flag effect that gives a House a per-turn chance that one of its members gets ill, stored as the
 * Amount of its EffectConfig. Outside code obtains it only through the name-based Get, which takes
 * an instance from the pooled-object helper and binds it to the house.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetIllProbFlagEffectOnHouse :
		SimpleFlagEffect<House, GetIllProbFlagEffectOnHouse.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			public
			EffectConfig(string configName, string reasonScript, float amount) : base(configName, "<av>{Amount}%</av> Probability House Member Gets Ill Each Turn", reasonScript, amount)
			{
			}
		}

		public static GetIllProbFlagEffectOnHouse
		Get(Game game, string configName, House house)
		{
			GetIllProbFlagEffectOnHouse retVal = DisposablePooledObject.Get(
				() => {
					return new GetIllProbFlagEffectOnHouse();
				});
			retVal.InitializeSimpleFlagEffect(game, configName, house);
			return retVal;
		}

		/// <summary>
		/// Private, unlike the character version, so no class outside this one can derive from it
		/// or construct it directly.
		/// </summary>
		private
		GetIllProbFlagEffectOnHouse()
		{
		}
	}
}

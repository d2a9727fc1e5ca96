/*
 * Flag effect that gives a House a per-turn chance that a member is healed, stored as its
 * EffectConfig's Amount. Its only public entry is the name-based Get, which takes an instance from
 * the pooled-object helper and binds it to the house.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
	internal class GetWellProbFlagEffectOnHouse :
		SimpleFlagEffect<House, GetWellProbFlagEffectOnHouse.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			public
			EffectConfig(string configName, string reasonScript, float amount) : base(configName, "<av>{Amount}%</av> Probability House Member Being Healed Each Turn", reasonScript, amount)
			{
			}
		}

		public static GetWellProbFlagEffectOnHouse
		Get(Game game, string configName, House house)
		{
			GetWellProbFlagEffectOnHouse retVal = DisposablePooledObject.Get(
				() => {
					return new GetWellProbFlagEffectOnHouse();
				});
			retVal.InitializeSimpleFlagEffect(game, configName, house);
			return retVal;
		}

		/// <summary>
		/// Private, so only this class can create instances and no outside class can derive from
		/// it.
		/// </summary>
		private
		GetWellProbFlagEffectOnHouse()
		{
		}
	}
}

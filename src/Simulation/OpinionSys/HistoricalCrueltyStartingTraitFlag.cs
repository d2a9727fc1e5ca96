/*
 * Defines the house flag that carries the cruelty trait's opinion effect. Get takes an instance
 * from the pool, initializes it for the given house, and attaches a head-general opinion effect
 * looked up under the key "HistoricalCrueltyBonus". The static constructor registers the effect
 * config under that same key, so the two strings must stay identical. Every instance returns the
 * one shared static FlagConfig.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;


namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
	class HistoricalCrueltyStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType
	{
		public static HistoricalCrueltyStartingTraitFlag Get(Game game, House house)
		{
			// The lambda gives the pool helper access to the private constructor, which outside
			// code cannot call.
			var result = DisposablePooledObject.Get<HistoricalCrueltyStartingTraitFlag>(() => new HistoricalCrueltyStartingTraitFlag());
			result.InitializeEffectivenessFlag(game, house);
			result.AddFlagEffect(HeadGeneralOpinionFlagEffect.Get(game, "HistoricalCrueltyBonus", house));
			return result;
		}

		private static readonly EntityFlagBase.Config FixedFlagConfig =
			new EntityFlagBase.Config("Opinion.HistoricalCruelty.StartingFlag", null, null, "Opinion.HistoricalCruelty.Description", Parameters.GetString("HistoricalCrueltyStartingTraitFlag.Title"),
				new SimpleImageRef("traitcruel", ColorLibrary.Purple), 2000);

		private static readonly OpinionFlagEffectConfig EffectConfig =
			new OpinionFlagEffectConfig(-0.1f, Parameters.GetString("HistoricalCrueltyStartingTraitFlag.Title"));

		static HistoricalCrueltyStartingTraitFlag()
		{
			// C# runs a static constructor before any static member is used, so this config is
			// registered before Get first looks it up.
			Parameters.Add("HistoricalCrueltyBonus", EffectConfig);
		}

		private HistoricalCrueltyStartingTraitFlag()
		{
		}

		protected override EntityFlagBase.Config FlagConfig
		{
			get { return FixedFlagConfig; }
		}
	}
}

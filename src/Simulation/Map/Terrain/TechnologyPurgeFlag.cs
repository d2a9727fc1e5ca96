/*
 * Terrain flag that gives its system two effects, both labelled "Fundamentalist History", tied to
 * HouseRole.Technology and given a value of -20. One is a role-effectiveness multiplier and the
 * other is a house score bonus. Both configs are defined in this class and registered in
 * Parameters by the static constructor.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	class TechnologyPurgeFlag : TerrainFlag, IAutomaticallyInitializedType
	{
		private static readonly Config TechnologyPurgeConfig =
			new Config("TerrainTechnologyPurge",
			           null,
			           null,
			           "Terrain.TechnologyPurge.Description",
			           "Technology Purge",
				new SimpleImageRef("icon_revoltvassal", ColorLibrary.Purple),
			           2000,
			           true,
			           true);

		/// <summary>
		/// The value is negative, the opposite sign of the 15 that RuinedEncyclopediaFlag uses for
		/// the same role.
		/// </summary>
		private static readonly EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig EffectivenessEffectConfig =
			new EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig("TechnologyPurgeEffectivenessEffect",
																				 "Fundamentalist History",
																				 -20,
																				 HouseRole.Technology);

		private static readonly HouseScoreBonusOnSystemFlagEffect.EffectConfig ScoreEffectConfig =
			new HouseScoreBonusOnSystemFlagEffect.EffectConfig("TechnologyPurgeScoreEffect",
			                                                             "Fundamentalist History",
			                                                             -20,
			                                                             HouseRole.Technology);

		/// <summary>
		/// Runs after the field initializers and before the first Get, so each config is registered
		/// under its own ConfigName before any flag uses it.
		/// </summary>
		static TechnologyPurgeFlag()
		{
			Parameters.Add(EffectivenessEffectConfig.ConfigName, EffectivenessEffectConfig);
			Parameters.Add(ScoreEffectConfig.ConfigName, ScoreEffectConfig);
		}

		public static TechnologyPurgeFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each must be initialized with its system
			// before either effect is attached.
			var flag = DisposablePooledObject.Get(() => new TechnologyPurgeFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.Get(game, EffectivenessEffectConfig, starSystem));
			flag.AddFlagEffect(HouseScoreBonusOnSystemFlagEffect.Get(game, ScoreEffectConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return TechnologyPurgeConfig; } }

		private TechnologyPurgeFlag()
		{
		}
	}
}

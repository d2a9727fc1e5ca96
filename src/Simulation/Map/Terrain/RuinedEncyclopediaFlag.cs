/*
 * Terrain flag that gives its home system one role-effectiveness multiplier effect for
 * HouseRole.Technology. Unlike the AddTerrain-based flags, its effect config is defined in this
 * class. The static constructor registers that config in Parameters under its ConfigName.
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
	class RuinedEncyclopediaFlag : TerrainFlag, IAutomaticallyInitializedType
	{
		private static readonly Config RuinedEncyclopediaConfig =
			new Config("TerrainRuinedEncyclopedia",
			           null,
			           null,
			           "Terrain.RuinedEncyclopedia.Description",
			           "Ruined Encyclopedia",
				new SimpleImageRef("technology", ColorLibrary.TechnologyColor),
			           2000,
			           true,
			           true);

		/// <summary>
		/// Uses a value of 15 for the Technology role, while TechnologyPurgeFlag uses -20 for the
		/// same role.
		/// </summary>
		private static readonly EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig EffectConfig =
			new EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig("RuinedEncyclopediaEffectivenessEffect",
			                                                                     "Ruined Encyclopedia",
			                                                                     15,
			                                                                     HouseRole.Technology);

		/// <summary>
		/// Field initializers run first, so EffectConfig already exists when it is registered.
		/// Registration happens before the first Get.
		/// </summary>
		static RuinedEncyclopediaFlag()
		{
			Parameters.Add(EffectConfig.ConfigName, EffectConfig);
		}

		public static RuinedEncyclopediaFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each is initialized with its system before
			// the effect is attached.
			var flag = DisposablePooledObject.Get(() => new RuinedEncyclopediaFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.Get(game, EffectConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return RuinedEncyclopediaConfig; } }

		private RuinedEncyclopediaFlag()
		{
		}
	}
}

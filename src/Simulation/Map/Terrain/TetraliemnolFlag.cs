/*
 * Terrain flag that gives its home system one role-effectiveness multiplier effect for
 * HouseRole.Security, with a value of 15. Its effect config is defined in this class and
 * registered in Parameters by the static constructor.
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
	class TetraliemnolFlag : TerrainFlag, IAutomaticallyInitializedType
	{
		private static readonly Config TetraliemnolConfig =
			new Config("TerrainTetraliemnol",
			           null,
			           null,
			           "Terrain.Tetraliemnol.Description",
			           "Tetraliemnol",
				new SimpleImageRef("technology", ColorLibrary.SecurityColor),
			           2000,
			           true,
			           true);

		/// <summary>
		/// Same shape and value as RuinedEncyclopediaFlag's config, but for the Security role.
		/// </summary>
		private static readonly EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig EffectConfig =
			new EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig("TetraliemnolEffectivenessEffect",
			                                                                     "Tetraliemnol",
			                                                                     15,
			                                                                     HouseRole.Security);

		/// <summary>
		/// Field initializers run first, so EffectConfig already exists when it is registered under
		/// its ConfigName. Registration happens before the first Get.
		/// </summary>
		static TetraliemnolFlag()
		{
			Parameters.Add(EffectConfig.ConfigName, EffectConfig);
		}

		public static TetraliemnolFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each is initialized with its system before
			// the effect is attached.
			var flag = DisposablePooledObject.Get(() => new TetraliemnolFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.Get(game, EffectConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return TetraliemnolConfig; } }

		private TetraliemnolFlag()
		{
		}
	}
}

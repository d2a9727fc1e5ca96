/*
 * Terrain flag that gives its star system one skill-increase-rate bonus effect, configured by
 * AddTerrain.SkillIncreaseFromLowGravityMoonConfig.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	class LowGravityMoonFlag : TerrainFlag
	{
		private static readonly Config LowGravityMoonConfig =
			new Config("TerrainLowGravityMoon",
			           null,
			           null,
			           "Terrain.LowGravityMoon.Description",
			           "Low Gravity Moon",
				new SimpleImageRef("icon_terrain_moon", ColorLibrary.Disabled),
			           2000,
			           true,
			           true);

		public static LowGravityMoonFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each must be initialized with its system
			// before the effect is attached.
			var flag = DisposablePooledObject.Get(() => new LowGravityMoonFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(SkillIncreaseRateBonusFlagEffect<StarSystem>.Get(game, AddTerrain.SkillIncreaseFromLowGravityMoonConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return LowGravityMoonConfig; } }

		/// <summary>
		/// The constructor is private, so instances are created only through Get.
		/// </summary>
		private LowGravityMoonFlag()
		{
		}
	}
}

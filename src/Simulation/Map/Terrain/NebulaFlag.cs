/*
 * Terrain flag that gives its star system one defensive-fleet-strength bonus effect, configured by
 * AddTerrain.DefensiveFleetBonusFromNebulaConfig.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	class NebulaFlag : TerrainFlag
	{
		private static readonly Config NebulaConfig =
			new Config("TerrainNebula",
			           null,
			           null,
			           "Terrain.Nebula.Description",
			           "Nebula",
				new SimpleImageRef("icon_terrain_nebula", RGBColor.FromHex("#8B74BD")),
			           2000,
			           true,
			           true);

		public static NebulaFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each must be initialized with its system
			// before the effect is attached.
			var flag = DisposablePooledObject.Get(() => new NebulaFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(DefensiveFleetStrengthBonusFlagEffect.Get(game, AddTerrain.DefensiveFleetBonusFromNebulaConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return NebulaConfig; } }

		/// <summary>
		/// The constructor is private, so instances are created only through Get.
		/// </summary>
		private NebulaFlag()
		{
		}
	}
}

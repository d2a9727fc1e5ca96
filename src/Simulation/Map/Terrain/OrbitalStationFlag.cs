/*
 * Terrain flag that gives its star system one noble-fleet-strength effect, configured by
 * AddTerrain.NobleFleetPenaltyFromOrbitalConfig.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	class OrbitalStationFlag : TerrainFlag
	{
		private static readonly Config NebulaConfig =
			new Config("TerrainOrbitalStation",
			           null,
			           null,
			           "Terrain.OrbitalStation.Description",
			           "Orbital Station",
				new SimpleImageRef("icon_terrain_satellite", RGBColor.FromHex("#C0C0C0")),
			           2000,
			           true,
			           true);

		public static OrbitalStationFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each must be initialized with its system
			// before the effect is attached.
			var flag = DisposablePooledObject.Get(() => new OrbitalStationFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(NobleFleetStrengthBonusFlagEffect.Get(game, AddTerrain.NobleFleetPenaltyFromOrbitalConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return NebulaConfig; } }

		/// <summary>
		/// The constructor is private, so instances are created only through Get.
		/// </summary>
		private OrbitalStationFlag()
		{
		}
	}
}

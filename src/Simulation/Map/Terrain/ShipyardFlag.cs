/*
 * Terrain flag that gives its star system one replenish-rate bonus effect, configured by
 * AddTerrain.ReplenishRateFromShipyardConfig.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	class ShipyardFlag : TerrainFlag
	{
		private static readonly Config NebulaConfig =
			new Config("TerrainShipyard",
			           null,
			           null,
			           "Terrain.Shipyard.Description",
			           "Shipyard",
				new SimpleImageRef("icon_terrain_shipyard", RGBColors.Orange),
			           2000,
			           true,
			           true);

		public static ShipyardFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each must be initialized with its system
			// before the effect is attached.
			var flag = DisposablePooledObject.Get(() => new ShipyardFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(ReplenishRateBonusFlagEffect.Get(game, AddTerrain.ReplenishRateFromShipyardConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return NebulaConfig; } }

		/// <summary>
		/// The constructor is private, so instances are created only through Get.
		/// </summary>
		private ShipyardFlag()
		{
		}
	}
}

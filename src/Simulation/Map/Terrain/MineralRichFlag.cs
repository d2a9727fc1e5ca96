/*
 * Terrain flag that gives its star system one wealth-generation bonus effect, configured by
 * AddTerrain.WealthGenerationBonusFromMineralRichConfig.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	class MineralRichFlag : TerrainFlag
	{
		private static readonly Config MineralRichConfig =
			new Config("TerrainMineralRich",
			           null,
			           null,
			           "Terrain.MineralRich.Description",
			           "Mineral Rich",
				new SimpleImageRef("icon_terrain_mineralrich", ColorLibrary.Cyan),
			           2000,
			           true,
			           true);

		public static MineralRichFlag Get(Game game, StarSystem starSystem)
		{
			// Instances come from the object pool, and each must be initialized with its system
			// before the effect is attached.
			var flag = DisposablePooledObject.Get(() => new MineralRichFlag());
			flag.InitializeTerrainFlag(game, starSystem);
			flag.AddFlagEffect(WealthGeneratedBonusFlagEffect.Get(game, AddTerrain.WealthGenerationBonusFromMineralRichConfig, starSystem));
			return flag;
		}

		protected override Config FlagConfig { get { return MineralRichConfig; } }

		/// <summary>
		/// The constructor is private, so instances are created only through Get.
		/// </summary>
		private MineralRichFlag()
		{
		}
	}
}

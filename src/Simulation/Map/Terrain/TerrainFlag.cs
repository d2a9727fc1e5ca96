/*
 * Base for terrain flags: it stores the persisted star system that a flag belongs to and adds that
 * system to the flag's text values under the key "StarSystem".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain
{
	abstract class TerrainFlag : EntityFlagBase
	{
		[Persistence.PersistableProperty]
		public StarSystem StarSystem { get; private set; }

		protected TerrainFlag()
		{
		}

		protected void InitializeTerrainFlag(Game game, StarSystem starSystem)
		{
			InitializeEntityFlagBase(game, null);
			StarSystem = starSystem;
		}

		protected override void Populate(Dictionary<string, object> textDictionary)
		{
			base.Populate(textDictionary);
			textDictionary["StarSystem"] = StarSystem;
		}
	}
}

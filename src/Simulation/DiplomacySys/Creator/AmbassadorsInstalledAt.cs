/*
 * Story derivation that yields, for a star system, each ambassador installed at any house resident
 * there, gathered house by house through HouseDiplomacy. A system with no resident houses yields
 * nothing.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DiplomacySys;
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator {
    internal class AmbassadorsInstalledAt : Derivation<Character, StarSystem> {
    protected override void Derive(StarSystem starSystem) {
      foreach (House resident in starSystem.ResidentHouseList) {
        foreach (Character ambassador in resident.Get<HouseDiplomacy>().AmbassadorsInstalledHere) {
          this.AddDerived(ambassador);
        }
      }
    }
    protected override string GetLogicalMultiplesScriptPrefix() {
      return "the ambassadors installed at ";
    }
  }
}

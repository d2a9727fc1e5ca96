using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the heads (lords and ladies) of non-ruling houses in the given star system
    /// </summary>
    internal class NonRulingHeadsOfSystemDerivation : Derivation<Character, StarSystem>
    {
        protected override void Derive(StarSystem starSystem)
        {
            for (int i = 0; i < starSystem.ResidentHouseList.Count; i++)
            {
                if (starSystem.ResidentHouseList[i] != starSystem.RulingHouse)
                {
                    // Adds every head of each non-ruling house; the ruling house is left out by
                    // reference comparison.
                    AddDerived(starSystem.ResidentHouseList[i].HeadList);
                }
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the lords and ladies of ";
        }
    }
}

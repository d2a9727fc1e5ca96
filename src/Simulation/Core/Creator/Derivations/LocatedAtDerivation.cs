/*
 * Collects the characters hosted by each house resident in a star system.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the characters in the given star system
    /// </summary>
    internal class LocatedAtDerivation : Derivation<Character, StarSystem>
    {
        protected override void Derive(StarSystem starSystem)
        {
            foreach (House house in starSystem.ResidentHouseList)
            {
                HouseCore houseCore = house.Get<HouseCore>();
                // Houses without a HouseCore component are skipped and add no characters. Every
                // other house adds its whole HostedCharacters collection, in resident-list order.
                if (houseCore != null)
                {
                    AddDerived(houseCore.HostedCharacters);
                }
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the characters located at ";
        }
    }
}

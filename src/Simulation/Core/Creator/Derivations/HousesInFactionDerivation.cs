/*
 * Derives houses from a faction by walking its star systems in list order. For each system it adds
 * either the ruling house or all resident houses, depending on a checkbox child node.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the houses in the given faction
    /// </summary>
    internal class HousesInFactionDerivation : ComplexDerivation<House, Faction>
    {
        private readonly StoryBoolNode RulingOnly;

        public HousesInFactionDerivation()
        {
            // Registers the toggle as a fixed child; Derive and the script prefix both read its
            // IsChecked value.
            AddFixedChild(RulingOnly = new StoryBoolNode("Only Ruling Houses", null, true));
        }

        protected override void Derive(Faction faction)
        {
            for (int i = 0; i < faction.SystemList.Count; i++)
            {
                // When checked, a faction with three systems adds three ruling-house entries; when
                // unchecked, it adds every resident house of each system.
                if (RulingOnly.IsChecked)
                {
                    AddDerived(faction.SystemList[i].RulingHouse);
                }
                else
                {
                    AddDerived(faction.SystemList[i].ResidentHouseList);
                }
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            if (RulingOnly.IsChecked) return "the ruling houses in ";
            return "the houses in ";
        }
    }
}

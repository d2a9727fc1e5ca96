/*
 * Derives, for a house, the heir recorded on its RulingHouseInheritance component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator
{
    class HeirOfDerivation : Derivation<Character, House>
    {
        protected override void Derive(House house)
        {
            RulingHouseInheritance inheritance = house.Get<RulingHouseInheritance>();
            // A house without that component adds nothing, so it contributes no character to the
            // derivation.
            if (inheritance != null)
            {
                AddDerived(inheritance.Heir);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the heir of ";
        }
    }
}

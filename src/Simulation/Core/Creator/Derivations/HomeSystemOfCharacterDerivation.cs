/*
 * Derives a character's home system by passing character.GetHomeSystem() to AddDerived. The
 * description uses its own Parameters prefix.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    class HomeSystemOfCharacterDerivation : Derivation<StarSystem, Character>
    {
        protected override void Derive(Character character)
        {
            AddDerived(character.GetHomeSystem());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return Parameters.GetString("Prediction.Derivation.HomeSystemOfCharacter", true, null);
        }
    }
}

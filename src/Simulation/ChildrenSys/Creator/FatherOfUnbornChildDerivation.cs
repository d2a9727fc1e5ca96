/*
 * Derivation that maps a character to the father recorded in that character's pregnancy component.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
    internal class FatherOfUnbornChildDerivation : Derivation<Character, Character>
    {
        public FatherOfUnbornChildDerivation()
        {
            HelpInfo = "Returns the father of the child the given character is pregnant with (if any)";
        }

        protected override void Derive(Character character)
        {
            PregnancyComponent pregnancyComponent = character.Get<PregnancyComponent>();
            // A character without a PregnancyComponent yields no derived value. With one,
            // FatherOfBaby is added as it stands.
            if (pregnancyComponent != null)
                AddDerived(pregnancyComponent.FatherOfBaby);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            // Text key used as the prefix when this derivation's results are described.
            return Parameters.GetString("Prediction.Derivation.FatherOfUnbornChild");
        }
    }
}

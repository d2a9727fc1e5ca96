/*
 * Derivation step that maps a character to the one character it loves, read from its Love
 * component. A character without Love adds nothing, and the prefix names the result in script
 * text.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator
{
  internal class LoveInterestOfDerivation : Derivation<Character, Character>
  {
    protected override void Derive(Character character)
    {
      Love love = character.Get<Love>();
      if (love == null)
        return;
      this.AddDerived(love.LovedCharacter);
    }

    protected override string GetLogicalMultiplesScriptPrefix()
    {
      return "the love interests of ";
    }
  }
}

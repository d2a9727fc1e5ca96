/*
 * Derivation step for story contexts that maps a character to each partner in its illicit romance
 * list. A character without a CharacterRomance component adds nothing.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator
{
  internal class IllicitRomancticPartnersOfDerivation : Derivation<Character, Character>
  {
    protected override void Derive(Character character)
    {
      Telmetra.StarDynasties.Engine.RomanceSys.CharacterRomance characterRomance = character.Get<Telmetra.StarDynasties.Engine.RomanceSys.CharacterRomance>();
      if (characterRomance == null)
        return;
      // Each romance entry gives back the partner on the other side from the given character.
      for (int index = 0; index < characterRomance.IllicitRomanceList.Count; ++index)
        this.AddDerived(characterRomance.IllicitRomanceList[index].GetOtherPartner(character));
    }

    protected override string GetLogicalMultiplesScriptPrefix()
    {
      return "the romantic partners of ";
    }
  }
}

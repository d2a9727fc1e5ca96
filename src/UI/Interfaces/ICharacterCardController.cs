/*
 * Controls a card that displays a character at a given world time, set against a contrast
 * character.
 */
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface ICharacterCardController : IControlController
  {
    void SetCharacter(CharacterView character, CharacterView contrastCharacter, WorldTime atTime);
  }
}

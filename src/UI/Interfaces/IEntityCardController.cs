/*
 * Controls a card for any entity view, set against a contrast character at a given world time; it
 * mirrors the character card but takes an EntityView.
 */
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IEntityCardController : IControlController
  {
    void Set(EntityView entity, CharacterView contrastCharacter, WorldTime atTime);
  }
}

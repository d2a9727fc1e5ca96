/*
 * Shows a character on a card control by turning domain characters into views through the game's
 * view manager before handing them to the card controller, optionally with a second character to
 * contrast against and a point in world time.
 */
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI
{
    internal class CharacterCardSubController : ControlSubController<ICharacterCardController>, ICharacterCardSubController
    {
        /// <summary>
        /// Shared size value offered to code that lays out character cards.
        /// </summary>
        internal static readonly UISize DefaultSize = new UISize(144, 128);

        public CharacterCardSubController(Game game, IPanelSubController parent, ICharacterCardController controller)
            : base(game, parent, controller)
        {
        }

        public void SetCharacter(Character character, WorldTime atTime = null)
        {
            // Passes null as the contrast view, so the card shows the character alone.
            Controller.SetCharacter(Game.ViewManager.GetView<CharacterView>(character), null, atTime);
        }

        public void SetCharacter(Character character, Character contrastCharacter, WorldTime atTime = null)
        {
            // Both characters go through the view manager, so the controller only ever receives
            // views.
            Controller.SetCharacter(Game.ViewManager.GetView<CharacterView>(character), Game.ViewManager.GetView<CharacterView>(contrastCharacter), atTime);
        }
    }
}

/*
 * Drives a character ribbon control: sections are configured first, then a character (and
 * optionally a contrast character) is turned into views through the game's view manager and passed
 * on together with an optional world time. Text is forwarded unchanged, and all other control
 * behaviour comes from the generic base class.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI
{
    internal class CharacterRibbonSubController : ControlSubController<ICharacterRibbonController>, ICharacterRibbonSubController
    {
        public CharacterRibbonSubController(Game game, IPanelSubController parent, ICharacterRibbonController controller)
            : base(game, parent, controller)
        {
        }

        /// <summary>
        /// The params array lets callers list sections inline; the array is handed to the
        /// controller as is.
        /// </summary>
        public void ConfigureRibbon(params CharacterRibbonSection[] sections)
        {
            Controller.ConfigureRibbon(sections);
        }

        public void SetCharacter(Character character, WorldTime atTime = null)
        {
            // No contrast character is given, so null goes in its place.
            Controller.SetCharacter(Game.ViewManager.GetView<CharacterView>(character), null, atTime);
        }

        public void SetCharacter(Character character, Character contrastCharacter, WorldTime atTime = null)
        {
            Controller.SetCharacter(Game.ViewManager.GetView<CharacterView>(character), Game.ViewManager.GetView<CharacterView>(contrastCharacter), atTime);
        }

        /// <summary>
        /// Text stays lazy here; the controller decides when to resolve it.
        /// </summary>
        public void SetText(LazyText text)
        {
            Controller.SetText(text);
        }
    }
}

/*
 * Wraps a button controller and passes text and enabled-state calls straight to it, with the
 * shared click, pointer, sizing and release behaviour coming from the generic base.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI.Interfaces;

namespace Telmetra.StarDynasties.Engine.UI
{
    internal class ButtonSubController : ControlSubController<IButtonController>, IButtonSubController
    {
        /// <summary>
        /// The base receives a null controller here, so Controller stays null until the internal
        /// Controller property is assigned; Set and ShowEnabled need that first.
        /// </summary>
        public ButtonSubController(Game game, IPanelSubController parent)
            : base(game, parent, null)
        {
        }

        public void Set(string text)
        {
            Controller.Set(text);
        }

        public void Set(LazyText text)
        {
            Controller.Set(text);
        }

        public void ShowEnabled(bool enabled)
        {
            Controller.ShowEnabled(enabled);
        }
    }
}

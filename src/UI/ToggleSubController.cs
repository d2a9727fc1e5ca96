/*
 * Exposes a toggle control: its checked state, label text and change event all pass through to an
 * IToggleController.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using StarDynasties.Engine.Text;
    using StarDynasties.Engine.Utility;
    using System;

    internal class ToggleSubController : ControlSubController<IToggleController>, IToggleSubController
    {
        /// <summary>
        /// Subscriptions go straight onto the controller's event, so the controller has to be
        /// attached first.
        /// </summary>
        public event EventHandler<ToggleValueChangedEventArgs> ValueChanged
        {
            add { this.Controller.ValueChanged += value; }
            remove { this.Controller.ValueChanged -= value; }
        }

        public bool IsChecked
        {
            get { return this.Controller.IsChecked; }
            set { this.Controller.IsChecked = value; }
        }

        /// <summary>
        /// The controller stays null until PanelSubController.AddToggle attaches it.
        /// </summary>
        internal ToggleSubController(Game game, IPanelSubController parent)
            : base(game, parent, null)
        {
        }

        public void SetText(LazyText text)
        {
            this.Controller.SetText(text);
        }
    }
}

/*
 * Exposes a slider control whose state lives entirely in an ISliderController. The range,
 * whole-number mode, current value and change event all read or write the controller directly.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using StarDynasties.Engine.Text;
    using System;

    internal class SliderSubController : ControlSubController<ISliderController>, ISliderSubController
    {
        /// <summary>
        /// Handlers are attached to the controller's own event, so the controller must be set
        /// before subscribing. Handlers receive whatever sender the controller raises with.
        /// </summary>
        public event EventHandler<SliderValueChangedEventArgs> ValueChanged
        {
            add { this.Controller.ValueChanged += value; }
            remove { this.Controller.ValueChanged -= value; }
        }

        public bool WholeNumbers
        {
            get { return this.Controller.WholeNumbers; }
            set { this.Controller.WholeNumbers = value; }
        }
        public float MaxValue
        {
            get { return this.Controller.MaxValue; }
            set { this.Controller.MaxValue = value; }
        }
        public float MinValue
        {
            get { return this.Controller.MinValue; }
            set { this.Controller.MinValue = value; }
        }
        /// <summary>
        /// Reads and writes go to the controller each time; nothing is cached here.
        /// </summary>
        public float Value
        {
            get { return this.Controller.Value; }
            set { this.Controller.Value = value; }
        }

        /// <summary>
        /// The controller is attached by PanelSubController.AddSlider after construction.
        /// </summary>
        internal SliderSubController(Game game, IPanelSubController parent)
            : base(game, parent, null)
        {
        }
    }
}

/*
 * Forwards bar value and colour calls unchanged to the IHorizontalBarController held by its
 * ControlSubController base, adding no logic of its own.
 */
using System;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.UI
{
    class HorizontalBarSubController : ControlSubController<IHorizontalBarController>, IHorizontalBarSubController
    {
        public HorizontalBarSubController(Game game, IPanelSubController parent)
            : base(game, parent, null)
        {
        }

        public void Set(Single value)
        {
            this.Controller.Set(value);
        }

        /// <summary>
        /// Passes the positive, neutral and negative colours in that order, whereas SetColor passes
        /// a single colour.
        /// </summary>
        public void SetColors(RGBColor positive, RGBColor neutral, RGBColor negative)
        {
            this.Controller.SetColors(positive, neutral, negative);
        }

        public void SetColor(RGBColor color)
        {
            this.Controller.SetColor(color);
        }
    }
}

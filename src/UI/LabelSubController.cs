/*
 * Wraps a label control: text, margins, color and text-height queries all pass straight to an
 * ILabelController. The parent panel attaches that controller after construction.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using StarDynasties.Engine.Text;
    using StarDynasties.Engine.Utility;

    internal class LabelSubController : ControlSubController<ILabelController>, ILabelSubController
    {
        /// <summary>
        /// Write-only: the value goes to the controller and cannot be read back here.
        /// </summary>
        public bool IsUsingTruncatedLinksFix
        {
            set { this.Controller.IsUsingTruncatedLinksFix = value; }
        }
        internal LabelSubController(Game game, IPanelSubController parent)
            : base(game, parent, null)
        {
        }

        public void SetText(LazyText text)
        {
            this.Controller.SetText(text);
        }

        /// <summary>
        /// Applies the same value to all four sides, e.g. 4 becomes (4, 4, 4, 4).
        /// </summary>
        public void SetMargin(float margin)
        {
            this.Controller.SetMargin(margin, margin, margin, margin);
        }
        public void SetMargin(float left, float top, float right, float bottom)
        {
            this.Controller.SetMargin(left, top, right, bottom);
        }

        public void SetColor(RGBColor color)
        {
            this.Controller.SetColor(color);
        }

        public float GetTextHeight()
        {
            return this.Controller.GetTextHeight();
        }
    }
}

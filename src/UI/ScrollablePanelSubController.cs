/*
 * A panel whose controller scrolls its content. It adds setters for content size, scroll bar
 * visibility and scroll position, and keeps the child management inherited from
 * PanelSubController.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;

    internal class ScrollablePanelSubController : PanelSubController<IScrollablePanelController>, IScrollablePanelSubController
    {
        /// <summary>
        /// Insets of 2 on the left, right and bottom, and 20 on top, in constructor order (left,
        /// top, right, bottom).
        /// </summary>
        public static readonly UIRectOffset WrapOffset = new UIRectOffset(2, 20, 2, 2);

        internal ScrollablePanelSubController(Game game, IPanelSubController parent, IScrollablePanelController controller)
            : base(game, parent, controller)
        {

        }

        /// <summary>
        /// Sets the size of the scrollable content, as distinct from the panel's own rect.
        /// </summary>
        public void SetContentSize(UISize size)
        {
            this.Controller.SetContentSize(size);
        }
        public void ShowHorizontalScrollBar(bool value)
        {
            this.Controller.ShowHorizontalScrollBar(value);
        }
        public void ShowVerticalScrollBar(bool value)
        {
            this.Controller.ShowVerticalScrollBar(value);
        }
        public void SetPosition(float horizontal, float vertical)
        {
            this.Controller.SetPosition(horizontal, vertical);
        }
    }
}

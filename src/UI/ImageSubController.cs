/*
 * Wraps an image control inside a panel, with each setter forwarding to an IImageController.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using StarDynasties.Engine.Text;
    using StarDynasties.Engine.Utility;

    internal class ImageSubController : ControlSubController<IImageController>, IImageSubController
    {
        /// <summary>
        /// The controller starts as null; PanelSubController.AddImage attaches it right after
        /// construction.
        /// </summary>
        public ImageSubController(Game game, IPanelSubController parent)
            : base(game, parent, null)
        {
        }

        public void SetImage(IImage image)
        {
            this.Controller.SetImage(image);
        }
        public void SetColor(RGBColor color)
        {
            this.Controller.SetColor(color);
        }
        public void SetImageType(ImageType type)
        {
            this.Controller.SetImageType(type);
        }
    }
}

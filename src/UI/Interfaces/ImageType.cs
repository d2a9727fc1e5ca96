/*
 * Whether a UI image is drawn as a simple or a sliced image.
 */
namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
    public enum ImageType
    {
        Simple,
        Sliced,
    }
}

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a image; the framework calls only Release on it.
  /// </summary>
  public interface IImageSubController : IControlSubController
  {
  }
}

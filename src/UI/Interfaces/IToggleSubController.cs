namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a toggle; the framework calls only Release on it.
  /// </summary>
  public interface IToggleSubController : IControlSubController
  {
  }
}

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a horizontal bar; the framework calls only Release on it.
  /// </summary>
  public interface IHorizontalBarSubController : IControlSubController
  {
  }
}

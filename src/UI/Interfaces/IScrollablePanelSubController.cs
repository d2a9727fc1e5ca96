namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a scrollable panel; like any panel it hears when a child is released.
  /// </summary>
  public interface IScrollablePanelSubController : IPanelSubController
  {
  }
}

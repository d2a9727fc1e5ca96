namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a slider; the framework calls only Release on it.
  /// </summary>
  public interface ISliderSubController : IControlSubController
  {
  }
}

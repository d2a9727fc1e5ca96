namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a label; the framework calls only Release on it.
  /// </summary>
  public interface ILabelSubController : IControlSubController
  {
  }
}

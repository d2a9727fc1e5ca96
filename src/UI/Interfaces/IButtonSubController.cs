namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a button; the framework calls only Release on it.
  /// </summary>
  public interface IButtonSubController : IControlSubController
  {
  }
}

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a character ribbon; the framework calls only Release on it.
  /// </summary>
  public interface ICharacterRibbonSubController : IControlSubController
  {
  }
}

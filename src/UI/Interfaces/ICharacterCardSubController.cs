namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a character card; the framework calls only Release on it.
  /// </summary>
  public interface ICharacterCardSubController : IControlSubController
  {
  }
}

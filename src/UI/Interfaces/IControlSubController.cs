using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Game-side half of a control; the framework calls Release when the control goes away.
  /// </summary>
  public interface IControlSubController
  {
    /// <summary>
    /// Releases any resources held by this control
    /// </summary>
    void Release();
  }
}

/*
 * Controls a button whose text is set from a plain string or from LazyText, and which can be shown
 * enabled or disabled.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IButtonController : IControlController
  {
    void Set(string text);
    void Set(LazyText text);
    void ShowEnabled(bool enabled);
  }
}

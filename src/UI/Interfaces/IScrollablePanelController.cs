/*
 * Controls a panel that has its own content size, a settable scroll position and separate
 * horizontal and vertical scroll bar visibility, while keeping all IPanelController operations.
 */
namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IScrollablePanelController : IPanelController, IControlController
  {
    void SetContentSize(UISize size);
    void SetPosition(float horizontal, float vertical);
    void ShowHorizontalScrollBar(bool value);
    void ShowVerticalScrollBar(bool value);
  }
}

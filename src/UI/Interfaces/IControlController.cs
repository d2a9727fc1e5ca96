using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Base contract for every control the panels create; each Add method on IPanelController returns
  /// one of these.
  /// </summary>
  public interface IControlController
  {
    /// <summary>
    /// Rectangle of this control relative to its parent.
    /// </summary>
    UIRect Rect { get; set; }

    /// <summary>
    /// Total size of the control (and any subcontrols).
    /// </summary>
    UISize Size { get; }

    /// <summary>
    /// Triggered whenever the control is clicked
    /// </summary>
    event EventHandler<PointerData> Clicked;

    /// <summary>
    /// Triggered whenever the user moves the pointer over the control
    /// </summary>
    event EventHandler<PointerData> PointerEntered;

    /// <summary>
    /// Triggered whenever the user moves the pointer off the control
    /// </summary>
    event EventHandler<PointerData> PointerExited;

    /// <summary>
    /// Sets the control as active in the UI. This should be used to deactivate irrelevant controls to improve
    /// performance.
    /// </summary>
    void SetActive(bool isActive);

    /// <summary>
    /// Releases any resources held by this control
    /// </summary>
    void Release();
  }
}

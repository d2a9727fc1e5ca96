namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Parent panels hear about child releases so they can drop their references to the child.
  /// </summary>
  public interface IPanelSubController : IControlSubController
  {
    /// <summary>
    /// Notifies the sub-controller that the supplied control has been released, allowing it to release
    /// any handles or references that it has to that control.
    /// </summary>
    void Released(IControlSubController control);
  }
}

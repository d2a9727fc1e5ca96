/*
 * Controls a list that can reload its data and scroll, with row positions given as floats.
 */
namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IListController : IControlController
  {
    void ReloadData();

    float GetIndexOfTopRow();
    void ScrollToRow(float index);
  }
}

using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// This should be implemented to provide control over the appearance and behavior of list items (i.e. cells). The framework
  /// will construct an instance of this interface for each cell in the list.
  /// </summary>
  public interface IListItemSubController : IPanelSubController
  {
    /// <summary>
    /// Performs any configuration specifically for a list item
    /// </summary>
    void Initialize(UISize cellSize);

    /// <summary>
    /// Updates the display of the cell to correspond to the cell index provided, using the supplied
    /// listSubController.
    /// </summary>
    void Update(IListSubController listSubController, int cellIndex);
  }
}

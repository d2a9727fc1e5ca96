using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Fills a run of slots in an entity sub-panel. Initialize must run before Update, and Update
  /// should not use more than the size Initialize returned.
  /// </summary>
  public interface IEntitySubPanelSubController
  {
    /// <summary>
    /// Determines how many subregions there are in this sub-panel. The parent panel will increment the Order
    /// property of AddPanelEvents appropriately to ensure that the sub-regions are placed contiguously.
    /// </summary>
    int NumSlots { get; }

    /// <summary>
    /// Initializes the subregions and returns the maximum size that this sub-region will ever use.
    /// </summary>
    UISize Initialize(UISize drawArea);

    /// <summary>
    /// Updates the sub-region with new information.
    /// </summary>
    /// <returns>Returns the amount of space actually used in this update</returns>
    UISize Update(ViewBase entity);
  }
}

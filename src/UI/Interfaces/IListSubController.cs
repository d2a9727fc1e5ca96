using System;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Supplies list data. Cell types may differ per index, but every cell has the same CellSize.
  /// </summary>
  public interface IListSubController : IControlSubController
  {
    /// <summary>
    /// The size of each cell in the list
    /// </summary>
    UISize CellSize { get; }

    /// <summary>
    /// The number of items in the list
    /// </summary>
    int NumItems { get; }

    /// <summary>
    /// Returns a Type object for a class implementing IListItemSubController for the supplied cell index
    /// </summary>
    Type GetCellType(int index);
  }
}

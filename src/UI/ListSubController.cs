/*
 * Holds the data behind a list control. SetData stores the record list and an optional context,
 * then asks the controller to reload. Cell controllers then read records through GetCellData and
 * share Context. The two-parameter subclass reports one fixed cell type for every row.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using StarDynasties.Engine.DomainComponentModel;
    using System;
    using System.Collections.Generic;

    internal abstract class ListSubController<TRec> : ControlSubController<IListController>, IListSubController
    {
        internal const float VerticalScrollbarWidth = 18;

        public abstract Type GetCellType(int index);
        private IList<TRec> CellDataList;

        public object Context { get; private set; }

        public UISize CellSize { get; private set; }

        public virtual int NumItems
        {
            // Reports 0 until SetData has supplied a list, or after SetData(null).
            get { return this.CellDataList is null ? 0 : this.CellDataList.Count; }
        }

        /// <summary>
        /// Parent is left null here; PanelSubController.AddList sets it when the list is added.
        /// </summary>
        public ListSubController(Game game, UISize cellSize)
            : base(game, null, null)
        {
            this.CellSize = cellSize;
        }

        /// <summary>
        /// Context and list are stored before ReloadData, so anything the reload reads through
        /// GetCellData or Context sees the new values.
        /// </summary>
        public void SetData(IList<TRec> cellDataList, object context = null)
        {
            this.Context = context;
            this.CellDataList = cellDataList;
            this.Controller.ReloadData();
        }

        public float GetIndexOfTopRow()
        {
            return this.Controller.GetIndexOfTopRow();
        }

        public void ScrollToRow(float index)
        {
            this.Controller.ScrollToRow(index);
        }

        internal TRec GetCellData(int cellIndex)
        {
            // Expects 0 to NumItems - 1; out-of-range indexes are left to the IList indexer.
            return this.CellDataList[cellIndex];
        }
    }

    internal class ListSubController<TRec, TCellType> : ListSubController<TRec>
    {
        public ListSubController(Game game, UISize cellSize)
            : base(game, cellSize)
        {
        }

        /// <summary>
        /// The index is ignored: every row uses TCellType.
        /// </summary>
        public override Type GetCellType(int index)
        {
            return typeof(TCellType);
        }
    }
}

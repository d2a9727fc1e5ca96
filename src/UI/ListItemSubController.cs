/*
 * Base classes for list cell controllers, built with a parameterless constructor and no game,
 * parent or controller. Initialize runs once, then Update fills the cell for a row. The generic
 * variant fetches the record and context from the owning typed list.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using log4net;
    using StarDynasties.Engine.Utility;

    internal abstract class ListItemSubController : PanelSubController, IListItemSubController
    {
        internal const float VerticalScrollbarWidth = 18;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ListItemSubController));

        internal ListItemSubController()
            : base(null, null, null) // its in a panel initialized before a game is initialized, so all we can do is have an empty constructor, and define Initialize
        {
            
        }

        /// <summary>
        /// The cell size is ignored; this only forwards to the parameterless Initialize.
        /// </summary>
        public void Initialize(UISize cellSize)
        {
            this.Initialize();
        }

        public abstract void Initialize();
        public abstract void Update(IListSubController listSubController, int cellIndex);
    }

    internal abstract class ListItemSubController<TRec> : ListItemSubController
    {
        public override void Update(IListSubController subController, int cellIndex)
        {
            // The list must be a ListSubController with the same TRec. Otherwise the cast gives
            // null and the next line fails.
            var listSubController = subController as ListSubController<TRec>;
            this.Update(listSubController.Context, listSubController.GetCellData(cellIndex));
        }

        public abstract void Update(object context, TRec cellData);
    }
}

/*
 * Central UI hub for the game. It keeps the registry of entity sub-panel factories and builds an
 * ordered list from it lazily, rebuilding after every add or remove. It creates sub-controllers by
 * reflection. It raises events for the UI layer, first turning domain entities into views through
 * Game.ViewManager. It also picks a text color from a value's sign.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using DomainComponentModel;
    using Evaluator;
    using Interfaces;
    using StarDynasties.Engine.Utility;
    using StarDynasties.Engine.Views;
    using StarDynasties.Engine.Views.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class UIManager
    {
        public static readonly RGBColor DefaultTextBackgroundColor = RGBColor.FromHex("#40404040");


        private static readonly RGBColor NegativeValue = RGBColor.FromHex("#FF8080");
        private static readonly RGBColor PositiveValue = RGBColor.FromHex("#80FF80");
        private static readonly RGBColor ZeroValue = RGBColor.FromHex("#FFFF80");


        /// <summary>
        /// Picks a color by sign: -3 gives NegativeValue, 0.5 gives PositiveValue, 0 gives
        /// ZeroValue. NaN fails both comparisons, so it also gives ZeroValue.
        /// </summary>
        public static RGBColor TextColorFromValue(float value)
        {
            if (value < 0)
                return NegativeValue;
            else if (value > 0)
                return PositiveValue;

            return ZeroValue;
        }


        private Game Game;


        /// <summary>
        /// Raised only through SimulateClick and the Request methods below; with no subscribers,
        /// nothing happens.
        /// </summary>
        public event Action<ViewBase, PointerData> EntityClicked;
        public event Action<VisibleUpdate> ShowUpdateRequested;
        public event Action<VisibleUpdate, UIPoint, IControlController> ShowUpdateContextRequested;
        public event Action<HouseView> ShowHierarchyRequested;
        public event Action<CharacterView> ShowFamilyTreeRequested;
        public event Action<IList<StarSystemView>> HighlightSystemsRequested;
        public event Action ClearHighlightedSystemsRequested;



        /// <summary>
        /// Registered factories in insertion order; this is the source for the ordered list.
        /// </summary>
        private List<EntitySubPanelFactory> EntitySubPanelFactoryList = new List<EntitySubPanelFactory>();
        /// <summary>
        /// Rebuilt from scratch each time the ordered list is recomputed.
        /// </summary>
        private DirectedTypeGraph<EntitySubPanelFactory> DirectedSubPanelTypeGraph;
        /// <summary>
        /// Null means stale; the next read of OrderedSubPanelFactoryList rebuilds it.
        /// </summary>
        private List<EntitySubPanelFactory> _OrderedSubPanelFactoryList;


        internal UIManager(Game game)
        {
            this.Game = game;
        }


        /// <summary>
        /// On the first read after a change, every factory is added to a new graph keyed by its
        /// PanelType. The order comes from DirectedTypeGraph.GetOrdered. Later reads return the
        /// same cached list until a factory is added or removed.
        /// </summary>
        public IList<EntitySubPanelFactory> OrderedSubPanelFactoryList
        {
            get
            {
                if (this._OrderedSubPanelFactoryList is null)
                {
                    this.DirectedSubPanelTypeGraph = new DirectedTypeGraph<EntitySubPanelFactory>();
                    for (int i = 0; i < this.EntitySubPanelFactoryList.Count; i++)
                    {
                        this.DirectedSubPanelTypeGraph.AddInstance(this.EntitySubPanelFactoryList[i].PanelType, this.EntitySubPanelFactoryList[i]);
                    }
                    this._OrderedSubPanelFactoryList = this.DirectedSubPanelTypeGraph.GetOrdered().ToList();
                }
                return this._OrderedSubPanelFactoryList;
            }
        }

        /// <summary>
        /// Factories get a default button icon and no tooltip key unless given.
        /// </summary>
        internal void AddEntitySubPanelFactory(Type panelType, string buttonName, Func<Entity, bool> validityCheck, string buttonIcon = "icon_revoltnoble", string tooltipTextKey = null)
        {
            this.EntitySubPanelFactoryList.Add(new EntitySubPanelFactory(this.Game, panelType, buttonName, buttonIcon, tooltipTextKey, validityCheck));
            this._OrderedSubPanelFactoryList = null; // reset it so it gets recalculated, not initially for efficiency
        }

        /// <summary>
        /// Removes every factory whose PanelType is exactly T; ReferenceEquals on Type does not
        /// match subclasses. The cache is reset only when something is removed.
        /// </summary>
        internal void RemoveSubPanelFactory<T>()
        {
            var type = typeof(T);
            for (var i = 0; i < EntitySubPanelFactoryList.Count; i++)
            {
                if (!ReferenceEquals(EntitySubPanelFactoryList[i].PanelType, type)) continue;
                EntitySubPanelFactoryList.RemoveAt(i);
                _OrderedSubPanelFactoryList = null;
                // Steps back after RemoveAt so the element that slid into this slot is checked.
                // With [A, T, T, B], removing at 1 makes i 0, then the loop moves it to 1, where
                // the second T now sits.
                i--;
            }
        }

        /// <summary>
        /// Same construction as EntitySubPanelFactory.Create, but with the type passed in. The type
        /// needs a parameterless constructor and must derive from EntitySubPanelSubController.
        /// </summary>
        public IEntitySubPanelSubController GetSubPanel(Type type, IEntitySubPanelController controller)
        {
            var subController = Activator.CreateInstance(type) as EntitySubPanelSubController;
            subController.SetRefs(this.Game, controller);
            return subController;
        }
        /// <summary>
        /// Sets only Game and the controller on the new instance, not a parent. The type needs a
        /// parameterless constructor and must derive from ControlSubController, otherwise the cast
        /// yields null.
        /// </summary>
        public IControlSubController GetSubController<T>(Type type, T controller)
            where T : IControlController
        {
            var subController = Activator.CreateInstance(type) as ControlSubController;
            subController.Game = this.Game;
            subController._Controller = controller;
            return subController;
        }

        internal void SimulateClick(object entity, PointerData e)
        {
            // Any entity is mapped to its view through GetEntityView before listeners see it.
            this.EntityClicked?.Invoke(this.Game.ViewManager.GetEntityView(entity), e);
        }
        internal void RequestShowUpdate(VisibleUpdate update)
        {
            ShowUpdateRequested?.Invoke(update);
        }
        internal void RequestShowUpdateContext(VisibleUpdate update, UIPoint offsetFromTopLeft, ControlSubController subController)
        {
            // Listeners get the sub-controller's underlying control controller, not the
            // sub-controller.
            ShowUpdateContextRequested?.Invoke(update, offsetFromTopLeft, subController._Controller);
        }
        internal void RequestShowHierarchy(House house)
        {
            ShowHierarchyRequested?.Invoke(this.Game.ViewManager.GetView<HouseView>(house));
        }
        internal void RequestShowFamilyTree(Character character)
        {
            ShowFamilyTreeRequested?.Invoke(this.Game.ViewManager.GetView<CharacterView>(character));
        }
        /// <summary>
        /// The views are copied into a new list, since callers may hand in a pooled list.
        /// </summary>
        internal void RequestHighlightSystems(IEnumerable<StarSystem> systems)
        {
            // With no subscribers, the null-conditional call skips evaluating its argument, so no
            // views are looked up.
            HighlightSystemsRequested?.Invoke(systems.Select(s => this.Game.ViewManager.GetView<StarSystemView>(s)).ToList());
        }
        internal void RequestClearHighlightedSystems()
        {
            ClearHighlightedSystemsRequested?.Invoke();
        }
    }
}

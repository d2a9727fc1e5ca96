/*
 * Is the base class for content blocks that are created on demand and dropped into entity panels.
 * After construction SetRefs supplies the game and the panel controller, and builds an inner
 * PanelSubController over that same controller. Control-building calls go to that inner panel,
 * while border, background and header calls go to the controller directly. The panel calls
 * Initialize with a proposed draw area and Update with each entity view; each returns DrawArea,
 * which subclasses may change.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI
{
    /// <summary>
    /// This is the thing that gets put into a panel.  Its like a standardized UI content puzzle
    /// peice, that is self contained, and communicates with its panel the best way it knows.
    /// </summary>
    internal abstract class EntitySubPanelSubController : IEntitySubPanelSubController
    {
        /// <summary>
        /// Indexed by slot count: 0 slots gives an empty area, 1 slot 316 by 316, 2 slots 636 by
        /// 316.
        /// </summary>
        internal static readonly UISize[] DrawAreaByNumSlots = new UISize[] 
        {
            new UISize(0, 0), 
            new UISize(316, 316), // 315+margin for tooltip
            new UISize(636, 316)
        };

        protected static readonly UISize TypicalSpacing = new UISize(8, 8);
        protected const float ListScrollbarWidth = 20;
        protected const float ListMarginRight = 6;
        /// <summary>
        /// Equals ListScrollbarWidth plus ListMarginRight: 20 + 6 = 26.
        /// </summary>
        protected const float ListAdjustWidth = 26;

        protected Game Game { get; private set; }
        public UISize DrawArea { get; protected set; }
        private IEntitySubPanelController Controller;
        private PanelSubController SubController; // Provide access to all the same control-getting behavior of panels

        // Normally we require a controller on instantiation, but because these are created dynamically, when requested by users,
        // we have to do the initialization here.
        internal void SetRefs(Game game, IEntitySubPanelController controller)
        {
            Game = game;
            Controller = controller;
            SubController = new PanelSubController(Game, null, Controller);
        }

        /// <summary>
        /// Receives the view's underlying model, not the view itself.
        /// </summary>
        protected abstract void Update(object entity);

        /// <summary>
        /// Subclasses override this to claim more slots; the base claims one.
        /// </summary>
        public virtual int NumSlots
        {
            get { return 1; }
        }

        #region Creation/Lifecycle
        /// <summary>
        /// Stores the proposed area, runs the subclass hook, which may change DrawArea through its
        /// protected setter, and returns the result; for example, passing 316 by 316 returns 316 by
        /// 316 unless an override changes it.
        /// </summary>
        public UISize Initialize(UISize drawArea)
        {
            DrawArea = drawArea;
            Initialize();
            return DrawArea;
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Unwraps the view to its Model before calling the abstract update, then reports DrawArea
        /// in case the update resized the content.
        /// </summary>
        public UISize Update(ViewBase entity)
        {
            Update(entity.Model);
            return DrawArea;
        }
        #endregion

        #region Particulars
        public void SetBorder()
        {
            // The width-only and colour-only overloads fill in the defaults of 2 pixels and the
            // panel default border colour, and all of them end at the two-argument overload.
            SetBorder(2);
        }

        public void SetBorder(RGBColor color)
        {
            SetBorder(2, color);
        }

        public void SetBorder(int width)
        {
            SetBorder(width, PanelSubController<IPanelController>.DefaultBorderColor);
        }

        public void SetBorder(int width, RGBColor color)
        {
            Controller.SetBorder(width, color);
        }

        public void SetBackgroundColor(RGBColor color)
        {
            Controller.SetBackgroundColor(color);
        }

        public void SetTooltip(ControlSubController control, Entity entity)
        {
            // Tooltips go through the inner panel, which already knows how to attach them to
            // controls.
            SubController.SetTooltip(control, entity);
        }

        public void SetTooltip(ControlSubController control, LazyText tooltipText)
        {
            SubController.SetTooltip(control, tooltipText);
        }
        #endregion

        #region UI Controls

        #region Panels
        public PanelSubController AddPanel(UIRect rect)
        {
            // Every Add method goes through the inner panel, so new controls are created on this
            // content's own controller.
            return SubController.AddPanel(rect);
        }

        public ScrollablePanelSubController AddScrollablePanel(UIRect rect)
        {
            return SubController.AddScrollablePanel(rect);
        }
        #endregion

        #region Controls
        public CharacterCardSubController AddCharacterCard(float x, float y, float width)
        {
            return SubController.AddCharacterCard(x, y, width);
        }

        public CharacterCardSubController AddCharacterCard(UIRect rect)
        {
            return SubController.AddCharacterCard(rect);
        }

        public LabelSubController AddLabel(UIRect rect, TextType type, TextAdjustment textAdjustment)
        {
            return SubController.AddLabel(rect, type, textAdjustment);
        }

        public ImageSubController AddImage(UIRect rect)
        {
            return SubController.AddImage(rect);
        }

        public ToggleSubController AddToggle(UIRect rect)
        {
            return SubController.AddToggle(rect);
        }

        public SliderSubController AddSlider(UIRect rect)
        {
            return SubController.AddSlider(rect);
        }

        public ButtonSubController AddButton(UIRect rect)
        {
            return SubController.AddButton(rect);
        }
        #endregion

        #region Headers
        protected void SetTitle(LazyText title, LazyText titleTooltip = null, string helpTopicID = null)
        {
            // Header text goes straight to the entity panel controller, not through the inner
            // panel.
            Controller.SetTitle(title, titleTooltip, helpTopicID);
        }

        protected void SetSubTitle(LazyText subTitle)
        {
            Controller.SetSubTitle(subTitle);
        }

        protected void SetHelpText(LazyText helpText)
        {
            Controller.SetHelpText(helpText);
        }
        #endregion
        #endregion

        #region Control-Specific Compositions
        // What we really want to do is allow anyone to assign any list to a rect.
        protected void AddList<T>(T listSubController, UIRect rect, float margin) where T : ControlSubController<IListController>, IListSubController
        {
            // The list wrapper is built by the caller and placed into the rect by the inner panel,
            // with margin passed along.
            SubController.AddList<T>(listSubController, rect, margin);
        }
        #endregion
    }
}

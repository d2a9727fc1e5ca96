/*
 * Builds and owns the child controls of a panel. Each Add method creates the child with this panel
 * as parent and a null controller, then has this panel's controller create the matching UI control
 * for it. It attaches the returned controller and records the child in ControlList. On release,
 * every recorded child is released, and children leave the list through Released. Borders,
 * background and tooltips forward to the panel's controller.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    using Interfaces;
    using StarDynasties.Engine.DomainComponentModel;
    using StarDynasties.Engine.Text;
    using StarDynasties.Engine.Utility;
    using StarDynasties.Engine.Views;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Non-generic form with the controller type fixed to IPanelController, used as the type of
    /// plain child panels.
    /// </summary>
    internal class PanelSubController : PanelSubController<IPanelController>
    {
        public PanelSubController(Game game, IPanelSubController parent, IPanelController controller)
            : base(game, parent, controller)
        {
        }
    }

    internal class PanelSubController<TController> : ControlSubController<TController>, IPanelSubController
        where TController : class, IPanelController
    {
        /// <summary>
        /// Border color for the SetBorder overloads that take no color.
        /// </summary>
        internal static readonly RGBColor DefaultBorderColor = RGBColor.FromHex("#4D264F");

        /// <summary>
        /// Children created through the Add methods, in creation order.
        /// </summary>
        private List<IControlSubController> ControlList = new List<IControlSubController>();

        internal PanelSubController(Game game, IPanelSubController parent, TController controller)
            : base(game, parent, controller)
        {
            
        }

        internal override void BeforeRelease()
        {
            // Loops over a snapshot, so removals through Released during the loop don't break the
            // enumeration of ControlList.
            foreach (var control in this.ControlList.ToList())
            {
                control.Release();
            }
        }

        /// <summary>
        /// A control not in the list is simply ignored, since List.Remove returns false.
        /// </summary>
        public void Released(IControlSubController control)
        {
            this.ControlList.Remove(control);
        }

        /// <summary>
        /// Uses width 2 by default together with DefaultBorderColor.
        /// </summary>
        public void SetBorder(int width = 2)
        {
            this.SetBorder(width, DefaultBorderColor);
        }
        /// <summary>
        /// Keeps the default width of 2.
        /// </summary>
        public void SetBorder(RGBColor color)
        {
            this.SetBorder(2, color);
        }
        public void SetBorder(int width, RGBColor color)
        {
            this.Controller.SetBorder(width, color);
        }

        public void SetBackgroundColor(RGBColor color)
        {
            this.Controller.SetBackgroundColor(color);
        }

        /// <summary>
        /// Only characters, houses, star systems and factions are mapped to a view. Any other
        /// entity, null included, leaves the control's tooltip as it was.
        /// </summary>
        internal void SetTooltip(ControlSubController control, Entity entity)
        {
            ViewBase view = null;
            if (entity is Character)
                view = this.Game.ViewManager.GetView<CharacterView>(entity);
            else if (entity is House)
                view = this.Game.ViewManager.GetView<HouseView>(entity);
            else if (entity is StarSystem)
                view = this.Game.ViewManager.GetView<StarSystemView>(entity);
            else if (entity is Faction)
                view = this.Game.ViewManager.GetView<FactionView>(entity);

            if (view != null)
            {
                // The tooltip is keyed by the child's own controller, not by the sub-controller.
                this.Controller.SetTooltip(control._Controller, view);
            }
        }
        internal void SetTooltip(ControlSubController control, LazyText tooltipText)
        {
            this.Controller.SetTooltip(control._Controller, tooltipText);
        }
        internal void ClearTooltip(ControlSubController control)
        {
            this.Controller.ClearTooltip(control._Controller);
        }

        /// <summary>
        /// The child is created first because the panel's controller takes it as an argument when
        /// building the UI control. The controller it returns is then attached to the child.
        /// </summary>
        public PanelSubController AddPanel(UIRect rect)
        {
            var panel = new PanelSubController(this.Game, this, null);
            panel.Controller = this.Controller.AddPanel(panel, rect);
            this.ControlList.Add(panel);
            return panel;
        }

        public ScrollablePanelSubController AddScrollablePanel(UIRect rect)
        {
            var panel = new ScrollablePanelSubController(this.Game, this, null);
            panel.Controller = this.Controller.AddScrollablePanel(panel, rect);
            this.ControlList.Add(panel);
            return panel;
        }

        /// <summary>
        /// Height is derived from width through the card's default width/height ratio. For example,
        /// width 120 with ratio 0.75 gives height 160.
        /// </summary>
        public CharacterCardSubController AddCharacterCard(float x, float y, float width)
        {
            return this.AddCharacterCard(new UIRect(x, y, width, width / CharacterCardSubController.DefaultSize.Ratio));
        }

        public CharacterCardSubController AddCharacterCard(UIRect rect)
        {
            var card = new CharacterCardSubController(this.Game, this, null);
            card.Controller = this.Controller.AddCharacterCard(card, rect);
            this.ControlList.Add(card);
            return card;
        }

        public EntityCardSubController AddEntityCard(UIRect rect)
        {
            var card = new EntityCardSubController(this.Game, this, null);
            card.Controller = this.Controller.AddEntityCard(card, rect);
            this.ControlList.Add(card);
            return card;
        }

        public CharacterRibbonSubController AddCharacterRibbon(UIRect rect)
        {
            var ribbon = new CharacterRibbonSubController(this.Game, this, null);
            ribbon.Controller = this.Controller.AddCharacterRibbon(ribbon, rect);
            this.ControlList.Add(ribbon);
            return ribbon;
        }

        /// <summary>
        /// Defaults to RevisedDefault text anchored top-left.
        /// </summary>
        public LabelSubController AddLabel(UIRect rect, TextType type = TextType.RevisedDefault, TextAdjustment textAdjustment = TextAdjustment.TopLeft)
        {
            var label = new LabelSubController(this.Game, this);
            label.Controller = this.Controller.AddLabel(label, rect, type, textAdjustment);
            this.ControlList.Add(label);
            return label;
        }

        public ImageSubController AddImage(UIRect rect)
        {
            var image = new ImageSubController(this.Game, this);
            image.Controller = this.Controller.AddImage(image, rect);
            this.ControlList.Add(image);
            return image;
        }

        /// <summary>
        /// The caller builds the list itself, and its constructor sets no parent, so Parent is set
        /// here before the controller is created.
        /// </summary>
        public void AddList<T>(T listSubController, UIRect rect, float margin)
            where T : ControlSubController<IListController>, IListSubController
        {
            listSubController.Parent = this;
            listSubController.Controller = this.Controller.AddList(listSubController, rect, margin);
            this.ControlList.Add(listSubController);
        }

        public ToggleSubController AddToggle(UIRect rect)
        {
            var toggle = new ToggleSubController(this.Game, this);
            toggle.Controller = this.Controller.AddToggle(toggle, rect);
            this.ControlList.Add(toggle);
            return toggle;
        }

        public SliderSubController AddSlider(UIRect rect)
        {
            var slider = new SliderSubController(this.Game, this);
            slider.Controller = this.Controller.AddSlider(slider, rect);
            this.ControlList.Add(slider);
            return slider;
        }

        public ButtonSubController AddButton(UIRect rect)
        {
            var button = new ButtonSubController(this.Game, this);
            button.Controller = this.Controller.AddButton(button, rect);
            this.ControlList.Add(button);
            return button;
        }
    }
}

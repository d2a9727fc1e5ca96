/*
 * Controls a container panel: it styles its border and background, attaches tooltips to child
 * controls, and creates those children. Each Add method takes a sub-controller and a rectangle,
 * and returns the new child's controller, which is itself an IControlController. AddPanel returns
 * an IPanelController and AddScrollablePanel returns an IScrollablePanelController, which derives
 * from it, so a nested tree of controls is built by calling Add methods on the panels returned.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IPanelController : IControlController
  {
    void SetBorder(int width, RGBColor color);
    void SetBackgroundColor(RGBColor color);

    /// <summary>
    /// Tooltips are keyed by child control; one overload builds the tooltip from an entity view and
    /// the other takes text directly.
    /// </summary>
    void SetTooltip(IControlController control, ViewBase entity);
    void SetTooltip(IControlController control, LazyText tooltipText);
    void ClearTooltip(IControlController control);

    IPanelController AddPanel(IPanelSubController subController, UIRect rect);
    IScrollablePanelController AddScrollablePanel(IScrollablePanelSubController subController, UIRect rect);
    ICharacterCardController AddCharacterCard(ICharacterCardSubController subController, UIRect rect);
    IEntityCardController AddEntityCard(IEntityCardSubController subController, UIRect rect);
    ICharacterRibbonController AddCharacterRibbon(ICharacterRibbonSubController subController, UIRect rect);
    /// <summary>
    /// Of the Add methods, only labels take a TextType and a TextAdjustment when they are created.
    /// </summary>
    ILabelController AddLabel(ILabelSubController subController, UIRect rect, TextType type, TextAdjustment adjustment);
    IImageController AddImage(IImageSubController subController, UIRect rect);
    IListController AddList(IListSubController subController, UIRect rect, float margin);
    IToggleController AddToggle(IToggleSubController subController, UIRect rect);
    ISliderController AddSlider(ISliderSubController subController, UIRect rect);
    IButtonController AddButton(IButtonSubController subController, UIRect rect);
  }
}

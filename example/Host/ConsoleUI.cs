/*
 * Implements the engine's Steam and UI controller interfaces for a text console, so that instead
 * of drawing, each widget writes a line to standard output describing what the engine set on it.
 * Every widget derives from ConsoleControl, which keeps its rectangle and a nesting depth used to
 * indent its output by two spaces per level. ConsolePanel creates the widgets: each Add call
 * returns a new widget one level deeper than the panel, so the printed tree follows the engine's
 * panel nesting. ConsoleList carries the UIManager down so that, on ReloadData, it can create a
 * panel for each cell and let the engine's sub-controller fill it. The Steam getters report false
 * or zero, and the setters for margins, colours, borders, tooltips and scrolling do nothing.
 */
using System;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Steam;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Host
{
    /// <summary>The front end's Steam part: prints every stat the engine reads or sets and every achievement it unlocks.</summary>
    class ConsoleSteam : ISteamworks
    {
        /// <summary>
        /// The read is only logged and always returns false, so the engine sees every boolean stat
        /// as unset.
        /// </summary>
        public bool GetStat(SteamStatBoolKey key) { Console.WriteLine("[steam] get " + key); return false; }
        public void SetStat(SteamStatBoolKey key, bool value) { Console.WriteLine("[steam] set " + key + " = " + value); }
        /// <summary>
        /// Every integer stat reads as 0, and SetStat below logs the value without storing it, so a
        /// later GetStat still gives 0.
        /// </summary>
        public int GetStat(SteamStatIntKey key) { Console.WriteLine("[steam] get " + key); return 0; }
        public void SetStat(SteamStatIntKey key, int value) { Console.WriteLine("[steam] set " + key + " = " + value); }
        public void UnlockAchievement(SteamAchievementKey key) { Console.WriteLine("[steam] achievement " + key); }
    }

    /// <summary>A widget: prints what the engine puts into it, indented by its depth in the panel.</summary>
    class ConsoleControl : IControlController
    {
        /// <summary>
        /// Nesting level; Print indents by 2 * Depth spaces, so depth 2 gives four leading spaces.
        /// </summary>
        protected readonly int Depth;
        public ConsoleControl(int depth, UIRect rect) { Depth = depth; Rect = rect; }
        public UIRect Rect { get; set; }
        /// <summary>
        /// Computed from Rect on each read, so assigning Rect also changes Size.
        /// </summary>
        public UISize Size { get { return new UISize(Rect.Width, Rect.Height); } }
        /// <summary>
        /// Nothing in these classes raises the pointer events; field-like events can only be raised
        /// inside ConsoleControl itself, and it never does.
        /// </summary>
        public event EventHandler<PointerData> Clicked;
        public event EventHandler<PointerData> PointerEntered;
        public event EventHandler<PointerData> PointerExited;
        /// <summary>
        /// Only hiding is reported; SetActive(true) prints nothing.
        /// </summary>
        public void SetActive(bool isActive) { if (!isActive) Print("(hidden)"); }
        public void Release() { }
        protected void Print(string text) { Console.WriteLine(new string(' ', 2 * Depth) + text); }
        /// <summary>
        /// Turns any text object into one plain string: null becomes empty, otherwise ToString() is
        /// taken and every run from '&lt;' to the next '&gt;' is removed, so
        /// "&lt;b&gt;Hi&lt;/b&gt;" prints as "Hi". A '&lt;' with no closing '&gt;' is kept.
        /// </summary>
        public static string Plain(object text) { return text == null ? "" : Regex.Replace(text.ToString(), "<[^>]*>", ""); }
    }

    class ConsoleLabel : ConsoleControl, ILabelController
    {
        public ConsoleLabel(int depth, UIRect rect) : base(depth, rect) { }
        public bool IsUsingTruncatedLinksFix { set { } }
        public void SetText(LazyText text) { Print("label: " + Plain(text)); }
        public void SetMargin(float left, float top, float right, float bottom) { }
        public void SetColor(RGBColor color) { }
        /// <summary>
        /// No text is laid out here, so the label's own rectangle height stands in as the text
        /// height.
        /// </summary>
        public float GetTextHeight() { return Rect.Height; }
    }

    class ConsoleButton : ConsoleControl, IButtonController
    {
        public ConsoleButton(int depth, UIRect rect) : base(depth, rect) { }
        public void Set(string text) { Print("button: " + text); }
        public void Set(LazyText text) { Print("button: " + Plain(text)); }
        /// <summary>
        /// Only the disabled state prints; enabling a button prints nothing.
        /// </summary>
        public void ShowEnabled(bool enabled) { if (!enabled) Print("(button disabled)"); }
    }

    class ConsoleImage : ConsoleControl, IImageController
    {
        public ConsoleImage(int depth, UIRect rect) : base(depth, rect) { }
        /// <summary>
        /// A null image is skipped without output; otherwise only its ID is shown.
        /// </summary>
        public void SetImage(IImage image) { if (image != null) Print("image: " + image.ID); }
        public void SetImageType(ImageType type) { }
        public void SetColor(RGBColor color) { }
    }

    class ConsoleToggle : ConsoleControl, IToggleController
    {
        bool _IsChecked;
        public ConsoleToggle(int depth, UIRect rect) : base(depth, rect) { }
        /// <summary>
        /// Every assignment prints, even when the value does not change, and nothing here raises
        /// ValueChanged.
        /// </summary>
        public bool IsChecked { get { return _IsChecked; } set { _IsChecked = value; Print("toggle: " + (value ? "[x]" : "[ ]")); } }
        public void SetText(LazyText text) { Print("toggle text: " + Plain(text)); }
        public event EventHandler<ToggleValueChangedEventArgs> ValueChanged;
    }

    class ConsoleSlider : ConsoleControl, ISliderController
    {
        float _Value;
        public ConsoleSlider(int depth, UIRect rect) : base(depth, rect) { }
        public bool WholeNumbers { get; set; }
        public float MaxValue { get; set; }
        public float MinValue { get; set; }
        /// <summary>
        /// The value is stored as given, with no clamping to MinValue..MaxValue and no rounding for
        /// WholeNumbers; the printed range is only informational, so 7 with range 0..5 prints
        /// "slider: 7 (0..5)".
        /// </summary>
        public float Value { get { return _Value; } set { _Value = value; Print("slider: " + value + " (" + MinValue + ".." + MaxValue + ")"); } }
        public event EventHandler<SliderValueChangedEventArgs> ValueChanged;
    }

    class ConsoleHorizontalBar : ConsoleControl, IHorizontalBarController
    {
        public ConsoleHorizontalBar(int depth, UIRect rect) : base(depth, rect) { }
        public void Set(float value) { Print("bar: " + value); }
        public void SetColors(RGBColor positive, RGBColor neutral, RGBColor negative) { }
        public void SetColor(RGBColor color) { }
    }

    class ConsoleCharacterCard : ConsoleControl, ICharacterCardController
    {
        public ConsoleCharacterCard(int depth, UIRect rect) : base(depth, rect) { }
        /// <summary>
        /// Only the main character's name is printed, or "-" for null; the contrast character and
        /// the time are not used.
        /// </summary>
        public void SetCharacter(CharacterView character, CharacterView contrastCharacter, WorldTime atTime) { Print("character card: " + (character == null ? "-" : character.GetName())); }
    }

    class ConsoleEntityCard : ConsoleControl, IEntityCardController
    {
        public ConsoleEntityCard(int depth, UIRect rect) : base(depth, rect) { }
        public void Set(EntityView entity, CharacterView contrastCharacter, WorldTime atTime) { Print("entity card: " + (entity == null ? "-" : entity.GetName())); }
    }

    class ConsoleCharacterRibbon : ConsoleControl, ICharacterRibbonController
    {
        public ConsoleCharacterRibbon(int depth, UIRect rect) : base(depth, rect) { }
        /// <summary>
        /// The sections are ignored; the ribbon prints only the character's name and its text.
        /// </summary>
        public void ConfigureRibbon(params CharacterRibbonSection[] sections) { }
        public void SetCharacter(CharacterView character, CharacterView contrastCharacter, WorldTime atTime) { Print("character ribbon: " + (character == null ? "-" : character.GetName())); }
        public void SetText(LazyText text) { Print("ribbon text: " + Plain(text)); }
    }

    /// <summary>A list: on ReloadData it builds and prints every cell through the UIManager.</summary>
    class ConsoleList : ConsoleControl, IListController
    {
        /// <summary>
        /// Needed to turn each row's cell type into a sub-controller when the list reloads.
        /// </summary>
        readonly UIManager UIManager;
        readonly IListSubController SubController;
        public ConsoleList(int depth, UIRect rect, UIManager uiManager, IListSubController subController) : base(depth, rect) { UIManager = uiManager; SubController = subController; }
        /// <summary>
        /// Builds every row at once, with no scrolling or reuse. For each index it makes a fresh
        /// ConsolePanel one level deeper and sized to CellSize, asks the UIManager for the
        /// sub-controller of that row's cell type bound to the panel, then initializes and updates
        /// it with the list's sub-controller and the row index so the cell prints its own contents.
        /// With 3 items, three cell panels print under "list: 3 items".
        /// </summary>
        public void ReloadData()
        {
            Print("list: " + SubController.NumItems + " items");
            for (int i = 0; i < SubController.NumItems; i++)
            {
                var cell = new ConsolePanel(Depth + 1, new UIRect(SubController.CellSize), UIManager);
                // The returned sub-controller is cast to the list-item interface; a cell type
                // yielding any other kind throws here.
                var item = (IListItemSubController)UIManager.GetSubController(SubController.GetCellType(i), cell);
                // Initialize gets the cell size before Update fills the row from the list's data;
                // both run once per row on every reload.
                item.Initialize(SubController.CellSize);
                item.Update(SubController, i);
            }
        }
        /// <summary>
        /// There is no scroll position: the top row is always 0, and ScrollToRow has no effect.
        /// </summary>
        public float GetIndexOfTopRow() { return 0; }
        public void ScrollToRow(float index) { }
    }

    /// <summary>A panel, scrollable panel or entity sub-panel: prints its title and hands out child widgets.</summary>
    class ConsolePanel : ConsoleControl, IEntitySubPanelController, IScrollablePanelController
    {
        /// <summary>
        /// Passed on to every child panel and list so that lists nested at any depth can still
        /// build their cells.
        /// </summary>
        readonly UIManager UIManager;
        public ConsolePanel(int depth, UIRect rect, UIManager uiManager) : base(depth, rect) { UIManager = uiManager; }
        /// <summary>
        /// The tooltip and help topic are dropped; only the title prints.
        /// </summary>
        public void SetTitle(LazyText title, LazyText titleTooltip, string helpTopicID) { Print("== " + Plain(title) + " =="); }
        public void SetSubTitle(LazyText subTitle) { Print("-- " + Plain(subTitle)); }
        public void SetHelpText(LazyText helpText) { Print("help: " + Plain(helpText)); }
        public void SetBorder(int width, RGBColor color) { }
        public void SetBackgroundColor(RGBColor color) { }
        public void SetTooltip(IControlController control, ViewBase entity) { }
        public void SetTooltip(IControlController control, LazyText tooltipText) { }
        public void ClearTooltip(IControlController control) { }
        public void SetContentSize(UISize size) { }
        public void SetPosition(float horizontal, float vertical) { }
        public void ShowHorizontalScrollBar(bool value) { }
        public void ShowVerticalScrollBar(bool value) { }
        /// <summary>
        /// Every Add method ignores its sub-controller and returns a fresh widget at Depth + 1 with
        /// the given rectangle; plain and scrollable panels are both this same class.
        /// </summary>
        public IPanelController AddPanel(IPanelSubController subController, UIRect rect) { return new ConsolePanel(Depth + 1, rect, UIManager); }
        public IScrollablePanelController AddScrollablePanel(IScrollablePanelSubController subController, UIRect rect) { return new ConsolePanel(Depth + 1, rect, UIManager); }
        public ICharacterCardController AddCharacterCard(ICharacterCardSubController subController, UIRect rect) { return new ConsoleCharacterCard(Depth + 1, rect); }
        public IEntityCardController AddEntityCard(IEntityCardSubController subController, UIRect rect) { return new ConsoleEntityCard(Depth + 1, rect); }
        public ICharacterRibbonController AddCharacterRibbon(ICharacterRibbonSubController subController, UIRect rect) { return new ConsoleCharacterRibbon(Depth + 1, rect); }
        public ILabelController AddLabel(ILabelSubController subController, UIRect rect, TextType type, TextAdjustment adjustment) { return new ConsoleLabel(Depth + 1, rect); }
        public IImageController AddImage(IImageSubController subController, UIRect rect) { return new ConsoleImage(Depth + 1, rect); }
        /// <summary>
        /// Unlike the other widgets, the list keeps its sub-controller, because ReloadData needs it
        /// to count and build rows; the margin is ignored.
        /// </summary>
        public IListController AddList(IListSubController subController, UIRect rect, float margin) { return new ConsoleList(Depth + 1, rect, UIManager, subController); }
        public IToggleController AddToggle(IToggleSubController subController, UIRect rect) { return new ConsoleToggle(Depth + 1, rect); }
        public ISliderController AddSlider(ISliderSubController subController, UIRect rect) { return new ConsoleSlider(Depth + 1, rect); }
        public IButtonController AddButton(IButtonSubController subController, UIRect rect) { return new ConsoleButton(Depth + 1, rect); }
    }
}

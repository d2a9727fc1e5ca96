/*
 * Holds named UI colours as static properties that keep their default value until Load runs. Load
 * fills every property through ColorLibrary.LoadColor, passing a "Color."-prefixed key built from
 * the property name together with a hex colour string. The setters are private, so Load is the
 * only writer, and it must run before any colour is read.
 */
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.UI
{
    static class ExtendedColorLibrary
    {
        public static RGBColor WindowBackground { get; private set; }
        public static RGBColor WindowBackgroundDarkerTint { get; private set; }
        public static RGBColor WindowEdge { get; private set; }
        public static RGBColor WindowHeaderText { get; private set; }

        public static RGBColor BarPositive { get; private set; }
        public static RGBColor BarNegative { get; private set; }

        public static RGBColor TextHelp { get; private set; }

        public static RGBColor ButtonHighlight { get; private set; }
        public static RGBColor ButtonHighlightSecondary { get; private set; }
        public static RGBColor ButtonHighlightImportant { get; private set; }

        public static RGBColor BottomToolbarBackground { get; private set; }
        public static RGBColor BottomToolbarPattern { get; private set; }
        public static RGBColor BottomToolbarTint { get; private set; }

        public static RGBColor Textbox { get; private set; }
        public static RGBColor TextboxLight { get; private set; }
        public static RGBColor TextboxDark { get; private set; }

        public static RGBColor CharacterSlotTint { get; private set; }

        internal static void Load()
        {
            WindowBackground = ColorLibrary.LoadColor("Color.WindowBackground", "#042025E6");
            // The same hex string is given for BottomToolbarTint and CharacterSlotTint, but each
            // of the three is looked up under its own key.
            WindowBackgroundDarkerTint = ColorLibrary.LoadColor("Color.WindowBackgroundDarkerTint", "#00000080");
            WindowEdge = ColorLibrary.LoadColor("Color.WindowEdge", "#D06D00");
            WindowHeaderText = ColorLibrary.LoadColor("Color.WindowHeaderText", "#020E11");

            BarPositive = ColorLibrary.LoadColor("Color.BarPositive", "#30b09c");
            BarNegative = ColorLibrary.LoadColor("Color.BarNegative", "#d91c25");

            TextHelp = ColorLibrary.LoadColor("Color.TextHelp", "#C0FFC0");

            ButtonHighlight = ColorLibrary.LoadColor("Color.ButtonHighlight", "#03c2de");
            ButtonHighlightSecondary = ColorLibrary.LoadColor("Color.ButtonHighlightSecondary", "#dcab00");
            // Shares its hex string with BarNegative but is looked up under its own key.
            ButtonHighlightImportant = ColorLibrary.LoadColor("Color.ButtonHighlightImportant", "#d91c25");

            // Uses the same hex string as WindowBackground, looked up under a separate key.
            BottomToolbarBackground = ColorLibrary.LoadColor("Color.BottomToolbarBackground", "#042025E6");
            BottomToolbarPattern = ColorLibrary.LoadColor("Color.BottomToolbarPattern", "#15635760");
            BottomToolbarTint = ColorLibrary.LoadColor("Color.BottomToolbarTint", "#00000080");

            Textbox = ColorLibrary.LoadColor("Color.Textbox", "#0e2b27a3");
            TextboxLight = ColorLibrary.LoadColor("Color.TextboxLight", "#0e2b2760");
            TextboxDark = ColorLibrary.LoadColor("Color.TextboxDark", "#071513a3");

            CharacterSlotTint = ColorLibrary.LoadColor("Color.CharacterSlotTint", "#00000080");
        }
    }
}

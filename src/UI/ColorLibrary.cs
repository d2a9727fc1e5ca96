/*
 * Holds the game's fixed UI palette as static colours, all set once by the static constructor from
 * hex strings, floats or other entries in the palette. Many entries are aliases of a few base
 * colours (the main, secondary and accent families), so the base colours must be assigned before
 * the entries that copy them. Property setters are private, so outside code can only read the
 * palette. GetColor maps a house role to one of its role colours, and LoadColor reads a colour
 * from parameters with a hex fallback.
 */
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Roles;

namespace Telmetra.StarDynasties.Engine.UI
{
    public static class ColorLibrary
    {
        // Ranks
        public static RGBColor RankArchon { get; private set; }
        public static RGBColor RankLeader { get; private set; }
        public static RGBColor RankRuler { get; private set; }
        public static RGBColor RankNoble { get; private set; }

        // Some base colors

        // Primary (70), Secondary (30), Accents
        // Team color + Grey = shades of the team color.

        // Main
        public static RGBColor Red { get; private set; }
        public static RGBColor Cyan { get; private set; }
        public static RGBColor Purple { get; private set; }
        public static RGBColor Yellow { get; private set; }

        // Secondary
        public static RGBColor Red2 { get; private set; }
        public static RGBColor Cyan2 { get; private set; }
        public static RGBColor Purple2 { get; private set; }
        public static RGBColor Yellow2 { get; private set; }

        // Accent
        public static RGBColor Red3 { get; private set; }
        public static RGBColor Cyan3 { get; private set; }
        public static RGBColor Purple3 { get; private set; }
        public static RGBColor Yellow3 { get; private set; }

        public static RGBColor BadGreen { get; private set; }

        // General colors

        public static RGBColor Background { get; private set; }
        public static RGBColor UIHighlighted { get; private set; }
        public static RGBColor UIHighlightedDarker { get; private set; }
        public static RGBColor UIImportant { get; private set; }
        public static RGBColor Disabled { get; private set; }

        public static RGBColor TextBox { get; private set; }
        public static RGBColor TextNormal { get; private set; }
        public static RGBColor TextDarker { get; private set; }
        public static RGBColor TextHighlighted { get; private set; }
        public static RGBColor TextInactiveTooltipOrClickable { get; private set; }
        public static RGBColor TextTooltipped { get; private set; }
        public static RGBColor TextTooltippedClickable { get; private set; }
        public static RGBColor TextTooltippedClickableHovered { get; private set; }
        public static RGBColor Negative { get; private set; }
        public static RGBColor Positive { get; private set; }
        public static RGBColor NeutralValue { get; private set; }
        public static RGBColor Header { get; private set; }
        public static RGBColor Seperator { get; private set; }

        public static RGBColor AdminColor { get; private set; }
        public static RGBColor MilitaryColor { get; private set; }
        public static RGBColor DiplomacyColor { get; private set; }
        public static RGBColor SecurityColor { get; private set; }
        public static RGBColor TechnologyColor { get; private set; }

        /// <summary>
        /// The runtime runs this once, before the first access to any member, so every property has
        /// its value by the time it is read.
        /// </summary>
        static ColorLibrary()
        {
            // Main colors
            Red = RGBColor.FromHex("#d91c25");
            Cyan = RGBColor.FromHex("#03c2de");
            Purple = RGBColor.FromHex("#7335ad");
            Yellow = RGBColor.FromHex("#dcab00");

            Red2 = RGBColor.FromHex("#990e0e");
            Cyan2 = RGBColor.FromHex("#01889c");
            Purple2 = RGBColor.FromHex("#391e64");
            Yellow2 = RGBColor.FromHex("#936100");

            Red3 = RGBColor.FromHex("#5f0505");
            Cyan3 = RGBColor.FromHex("#043f48");
            Purple3 = RGBColor.FromHex("#1a113d");
            Yellow3 = RGBColor.FromHex("#412f0b");

            // Bad is this versus Red
            BadGreen = RGBColor.FromHex("#03dc00");

            // Archon and Leader ranks reuse the main colours; Ruler and Noble get their own hex
            // values.
            RankArchon = Cyan;
            RankLeader = Yellow;
            RankRuler = RGBColor.FromHex("#c0c0c0");
            RankNoble = RGBColor.FromHex("#cd7f32");

            Background = RGBColor.FromHex("#0e2b27");
            UIHighlighted = RGBColor.FromHex("#30b09c");
            UIHighlightedDarker = RGBColor.FromHex("#156357");
            UIImportant = Yellow;
            Disabled = RGBColor.FromHex("#373e40");

            // Built from Background plus a factor of 0.9, so Background must already be assigned
            // above this line.
            TextBox = new RGBColor(Background, 0.9f);
            TextNormal = RGBColor.FromHex("#c8dde2");
            TextDarker = RGBColor.FromHex("#74888d");
            TextHighlighted = Yellow;
            TextInactiveTooltipOrClickable = RGBColor.FromHex("#65D1E0");
            TextTooltipped = Cyan;
            // Both tooltip entries take the colour held by Cyan, through TextTooltipped.
            TextTooltippedClickable = TextTooltipped;
            TextTooltippedClickableHovered = RGBColors.White;
            Negative = Red;
            // Positive takes UIHighlighted's colour, and DiplomacyColor below takes Positive's, so
            // all three end up with the same colour.
            Positive = UIHighlighted;
            NeutralValue = Yellow;
            Header = UIHighlighted;
            Seperator = UIHighlightedDarker;

            AdminColor = Cyan;
            // The only role colour built from component floats instead of a hex string or an
            // alias.
            MilitaryColor = new RGBColor(.75f, .75f, .75f, 1.0f);
            DiplomacyColor = Positive;
            SecurityColor = Red;
            TechnologyColor = Yellow;
        }

        /// <summary>
        /// Reads the colour from the hex value of the key, or from the given hex string when the
        /// key has no value.
        /// </summary>
        internal static RGBColor LoadColor(string key, string defaultHex)
        {
            // The key only counts when Parameters reports a value for it; in every other case the
            // default hex is parsed.
            return RGBColor.FromHex(Parameters.IsKeyPresentWithValue(key) ? Parameters.GetString(key) : defaultHex);
        }

        public static RGBColor GetColor(HouseRole role)
        {
            // Only four roles are matched; Technology and any other role value fall to the default
            // branch and get TechnologyColor, so passing, say, an undefined cast value still
            // returns Yellow.
            switch (role)
            {
                case HouseRole.Administration:
                    return AdminColor;
                case HouseRole.Military:
                    return MilitaryColor;
                case HouseRole.Diplomacy:
                    return DiplomacyColor;
                case HouseRole.Security:
                    return SecurityColor;
                default:
                    return TechnologyColor;
            }
        }
    }
}

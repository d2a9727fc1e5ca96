/*
 * Adds a map mode that tints and labels each populated, visible star system by its number of
 * functional installations. The color blends from red through a neutral color to green.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    class InstallationsMapMode : DefaultMapMode
    {
        /// <summary>
        /// Anchor counts for the color scale: 1 maps to the low color, 4 to the neutral color and
        /// 13 to the good color.
        /// </summary>
        private const float LowInfra = 1;
        private const float MediumInfra = 4;
        private const float HighInfra = 13;

        /// <summary>
        /// The tints use 0.3 alpha, and the label text reuses the same hue at full alpha.
        /// </summary>
        private static readonly RGBColor LowColor = new RGBColor(RGBColors.Red, 0.3f);
        private static readonly RGBColor MediumColor = new RGBColor(ColorLibrary.NeutralValue, 0.3f);
        private static readonly RGBColor GoodColor = new RGBColor(RGBColors.Green, 0.3f);

        public InstallationsMapMode(Game game) : base(game, new SimpleImageRef("assignment_maintain"), LazyText.Get(Parameters.GetString("Installations.MapMode.Tooltip", true, null)), true, true, false)
        {
        }

        public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
        {
            // Starts transparent, so systems that are unpopulated, not visible or without
            // installation data show no tint.
            color = contrastColor = RGBColors.Transparent;

            if(starSystem != null && starSystem.IsPopulated() && VisibilityDom.IsVisible(starSystem)) {
                var installations = starSystem.Get<StarInstallations>();
                if(installations != null) {
                    color = contrastColor = GetColor(installations.NumFunctionalInstallations);
                }
            }
        }

        public override LazyText GetText(StarSystem starSystem, Entity focus)
        {
            if(starSystem != null && starSystem.IsPopulated() && VisibilityDom.IsVisible(starSystem)) {
                // The label is followed by a space and then, when installation data exists, by the
                // functional count drawn in its scale color.
                var text = LazyText.Get(Parameters.GetString("Installations.MapMode.SystemLabel", true, null), " ");
                var installations = starSystem.Get<StarInstallations>();
                if(installations != null) {
                    text.AppendInColor(new RGBColor(GetColor(installations.NumFunctionalInstallations), 1), installations.NumFunctionalInstallations);
                }
                return text;
            }
            // Hidden or unpopulated systems fall back to the base map mode text.
            return base.GetText(starSystem, focus);
        }

        private RGBColor GetColor(int numFunctional)
        {
            RGBColor color;
            // Below 4 the blend fraction is (n − 1) / 3, so 2 functional gives one third of the
            // way from red to neutral. From 4 up it is (n − 4) / 9, so 7 gives one third of the
            // way from neutral to green.
            if(numFunctional < MediumInfra) {
                color = RGBColor.Lerp(LowColor, MediumColor, (float)(numFunctional - LowInfra) / (float)(MediumInfra - LowInfra));
            } else {
                color = RGBColor.Lerp(MediumColor, GoodColor, (float)(numFunctional - MediumInfra) / (float)(HighInfra - MediumInfra));
            }

            return color;
        }
    }
}

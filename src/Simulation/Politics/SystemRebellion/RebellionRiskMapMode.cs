/*
 * Colors the star map by each system's chance of rebellion and shows that chance in a tooltip.
 * GetColors and GetTooltip both resolve the system through
 * PoliticsDom.GetNearestStarSystemIfEmpty. Both skip any system whose faction isn't visible, and
 * both read the chance from the SystemRebellionDom fetched once in the constructor. Colors run
 * through three interpolated bands bounded by the probability thresholds below, and skipped
 * systems keep the default map mode's colors.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
    [After(typeof(DefaultMapMode))]
    class RebellionRiskMapMode : DefaultMapMode
    {
        /// <summary>
        /// Band endpoint colors, each built from a library color and 0.3f; the medium-high one sits
        /// halfway between yellow and red.
        /// </summary>
        private static readonly RGBColor LowRisk = new RGBColor(ColorLibrary.BadGreen, 0.3f);
        private static readonly RGBColor MediumLowRisk = new RGBColor(ColorLibrary.Yellow, 0.3f);
        private static readonly RGBColor MediumHighRisk = new RGBColor(RGBColor.Lerp(ColorLibrary.Yellow, ColorLibrary.Red, 0.5f), 0.3f);
        private static readonly RGBColor HighRisk = new RGBColor(ColorLibrary.Red, 0.3f);
        /// <summary>
        /// Band boundaries: the first band runs below 0.015, the second from 0.015 to 0.075, and
        /// the third from 0.075, reaching HighRisk at 0.2.
        /// </summary>
        private const float MediumLowRiskProb = 0.015f;
        private const float MediumHighRiskProb = 0.075f;
        private const float HighRiskProb = 0.2f;
        private SystemRebellionDom SystemRebellionDom;

        public RebellionRiskMapMode(Game game) : base(game,
            new SimpleImageRef("ringed-planet"),
            LazyText.Get("Population Rebellion Risk" + Environment.NewLine + Environment.NewLine + "The population of star systems marked in <" + ColorLibrary.BadGreen + ">green</color> are unlikely to revolt against their ruler, those in <" + ColorLibrary.Negative + ">red</color> are very close to revolt" + Environment.NewLine + Environment.NewLine + "This does not reflect the likelihood of the rulers of those systems to revolt against their faction's leader"),
            true, true, false)
        {
            this.SystemRebellionDom = game.Domains.Get<SystemRebellionDom>();
        }

        public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
        {
            // Base colors are set first so they remain whenever no system resolves or its faction
            // isn't visible.
            base.GetColors(starSystem, out color, out contrastColor, focus);

            var system = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
            if (system != null && VisibilityDom.IsVisible(system.Faction))
            {
                var probability = SystemRebellionDom.GetProb(system);
                if (probability < MediumLowRiskProb)
                {
                    color = contrastColor = RGBColor.Lerp(LowRisk, MediumLowRisk, probability / MediumLowRiskProb);
                    return;
                }
                else if (probability < MediumHighRiskProb)
                {
                    // Example: a probability of 0.045 gives (0.045 - 0.015) / 0.06 = 0.5, halfway
                    // between MediumLowRisk and MediumHighRisk.
                    color = contrastColor = RGBColor.Lerp(MediumLowRisk, MediumHighRisk, (probability - MediumLowRiskProb) / (MediumHighRiskProb - MediumLowRiskProb));
                    return;
                }
                else
                {
                    color = contrastColor = RGBColor.Lerp(MediumHighRisk, HighRisk, (probability - MediumHighRiskProb) / (HighRiskProb - MediumHighRiskProb));
                    return;
                }
            }
        }

        public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
        {
            var system = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
            if (system != null && VisibilityDom.IsVisible(system.Faction))
            {
                var probability = SystemRebellionDom.GetProb(system);
                // A chance of exactly zero uses the pv tag and any other chance uses nv; with the
                // n1 format, 0.0234 shows as 2.3%.
                if (probability == 0) return LazyText.Get("<pv>" + (probability * 100).ToString("n1") + "%</pv> Rebellion Chance");
                return LazyText.Get("<nv>" + (probability * 100).ToString("n1") + "%</nv> Rebellion Chance");
            }
            // Null when no system resolves or its faction isn't visible.
            return null;
        }
    }
}

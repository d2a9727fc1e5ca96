/*
 * Debug map mode that tints each star system by the importance level of its current ruler and
 * shows the importance calculator's explanation as the tooltip. Both methods find the ruler
 * through PoliticsDom.GetNearestStarSystemIfEmpty. When there is no ruler, the colours come from
 * the default map mode and the tooltip stays empty.
 */
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    internal class ImportanceMapMode : DefaultMapMode
    {
        private static readonly RGBColor HighestContactColor = new RGBColor(ColorLibrary.Cyan, 1.0f);
        private static readonly RGBColor LowestContactColor = new RGBColor(ColorLibrary.Cyan, 0.0f);

        public ImportanceMapMode(Game game)
            : base(game, true, true, false)
        {
            var text = LazyText.Get("Ruler Importance (DEBUG)");
            Icon = new SimpleTextElement("Ruler Importance", new SimpleImageRef("contact_highest"), null, text);
        }

        public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
        {
            var ruler = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem).GetCurrentRuler();
            if (ruler != null)
            {
                var importanceLevel = Game.Events.ImportanceCalculator.Calculate(ruler, false);
                // The blend weight from LowestContactColor to HighestContactColor is the level's
                // integer value divided by 4. For example, a level with integer value 2 gives 0.5,
                // halfway between them. Colour and contrast colour get the same blend.
                color = contrastColor = RGBColor.Lerp(LowestContactColor, HighestContactColor, (int)importanceLevel / 4.0f);
            }
            else
            {
                base.GetColors(starSystem, out color, out contrastColor, focus);
            }
        }


        public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
        {
            var result = LazyText.Get();

            var ruler = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem).GetCurrentRuler();
            if (ruler != null)
            {
                Game.Events.ImportanceCalculator.AppendExplanation(result, ruler, true);
            }

            return result;
        }
    }
}

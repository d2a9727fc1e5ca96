/*
 * A sub-panel shown for star systems, placed before the history panel, that lists a system's
 * infrastructure level and loot value. Initialize caches the economy domain and builds a single
 * label. Each Update rewrites the label's text and resizes both the label and the panel's draw
 * area to fit it.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    [CanBeShownFor(typeof(StarSystem))]
    [Before(typeof(RevisedHistoryPanel))]
    internal class StarEconPanel : EntitySubPanelSubController
    {
        private const float VerticalMargin = 8f;
        private static readonly LazyText TitleText = LazyText.Get("Economy");
        private static readonly ILog Log = LogManager.GetLogger(typeof(StarEconPanel));
        private EconomyDom EconomyDom;

        private LabelSubController Label;

        public override void Initialize()
        {
            EconomyDom = Game.Domains.Get<EconomyDom>();
            SetTitle(TitleText);
            Label = AddLabel(new UIRect(DrawArea), TextType.RevisedDefault,
                TextAdjustment.TopLeft);
            Label.SetMargin(0f, VerticalMargin, 0f, VerticalMargin);
        }

        protected override void Update(object entity)
        {
            SetTitle(TitleText, Game.GetText("Panel.StarEcon.Title.Tooltip", entity), "houseincome");
            var economy = (entity as StarSystem).Get<StarEconomy>();
            var label = LazyText.Get("Infrastructure: ").AppendNeutral(economy.InfrastructureLevel);
            // This newline, together with the one before Loot, leaves an empty line between the
            // two entries.
            label.Append(Environment.NewLine);
            label.Append(Environment.NewLine + "Loot: ").Append(new Cost(0, economy.GetLootWealthGain()));
            Label.SetText(label);
            // The height is measured after the text is set; writing it into DrawArea lets the
            // panel grow or shrink with the text.
            float height = Label.GetTextHeight();
            Label.Rect = new UIRect(0f, 0f, DrawArea.Width, height);
            DrawArea = new UISize(DrawArea.Width, height);
        }
    }
}

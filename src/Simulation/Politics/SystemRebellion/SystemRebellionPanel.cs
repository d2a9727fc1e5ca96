/*
 * Shows, for a star system, each active rebellion-risk reason and the combined chance of rebellion
 * on the next turn. Initialize lays out a risk label above a list separated by a thin line, and
 * creates or resets the list of reason views. Each Update collects the valid factors from
 * SystemRebellionDom and the non-zero change events from the system's SystemRebellionComponent. It
 * sums their probabilities, keeps the list ordered from highest to lowest, and writes the total as
 * a percentage and a "1 in N" estimate. FactorItem draws each row with alternating shading and a
 * percentage coloured by sign.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Environment=System.Environment;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
    [CanBeShownFor(typeof(StarSystem))]
    [Before(typeof(RevisedHistoryPanel))]
    class SystemRebellionPanel : EntitySubPanelSubController
    {
        static LazyText TitleText = LazyText.Get("Population Rebellion Risk");
        const float ListCellSpacing = 2;
        const float HeaderListSpacing = 8;
        const float RiskLabelHeight = 96;
        ListSubController<RebellionRiskFactorView> FactorListControl;
        LabelSubController RiskLabel;
        List<RebellionRiskFactorView> ActiveReasonList;
        public override void Initialize()
        {
            // The list is created on the first Initialize. Later calls dispose the views it still
            // holds before clearing it.
            if (ActiveReasonList == null)
            {
                ActiveReasonList = new List<RebellionRiskFactorView>();
            }
            else
            {
                ActiveReasonList.DisposeContentsAndClear();
            }

            SetTitle(TitleText);
            // The list top is 1 + 8 + 96 = 105, below the risk label, the gap and a one-pixel
            // line. Its height is whatever remains of the draw area, and it is 26 wider than the
            // draw area.
            UIRect listRect = new UIRect(0, 1 + HeaderListSpacing + RiskLabelHeight, DrawArea.Width + 26,
                                         DrawArea.Height - 1 - HeaderListSpacing - RiskLabelHeight);
            UISize cellSize = new UISize(DrawArea.Width + 6, FactorItem.CellHeight);
            // A one-pixel separator runs along the top edge of the list, 20 narrower than the
            // list.
            AddImage(new UIRect(0, listRect.Top, listRect.Width - 20, 1))
                .SetColor(ColorLibrary.Seperator);
            FactorListControl = new ListSubController<RebellionRiskFactorView, FactorItem>(Game, cellSize);
            AddList(FactorListControl, listRect, ListCellSpacing);

            // we wanna show the risk over the list
            var riskLabelRect = new UIRect(0, listRect.Top - 1 - HeaderListSpacing - RiskLabelHeight, DrawArea.Width,
                                           RiskLabelHeight);
            RiskLabel = AddLabel(riskLabelRect, TextType.RevisedMedium, TextAdjustment.Center);
        }

        protected override void Update(object entity)
        {
            SetTitle(TitleText, Game.GetText("Panel.RebellionRisk.Title.Tooltip", entity),
                     "systemrebellion");

            // The panel is only shown for star systems, and the lines below dereference starSystem
            // without a null check.
            var starSystem = entity as StarSystem;
            SetSubTitle(LazyText.Get(starSystem," against ",starSystem.GetCurrentRuler()));
            SetHelpText(LazyText.Get("Noble rebellions break out when a noble house believes it has enough support amongst the other houses and the common folk to overthrow the current ruling house and establish itself instead."+Environment.NewLine+Environment.NewLine+
                                     "This panel shows the risk that this will happen in any one turn on ",starSystem));

            var allReasons = Game.Domains.Get<SystemRebellionDom>().RebellionFactorList;
            ActiveReasonList.Clear();
            float totalRisk = 0;

            // find all risks applying to star system
            for (int i = 0; i < allReasons.Count; i++)
            {
                // Only factors valid for this system count. Negative probabilities are added as
                // well, so they can cancel out positive ones.
                if (allReasons[i].IsValid(starSystem))
                {
                    float prob = allReasons[i].GetProbability(starSystem);
                    totalRisk += prob;

                    // insert into list sorted from descending of probability
                    int insertIndex = ActiveReasonList.Count;
                    for (int j = 0; j < ActiveReasonList.Count; j++)
                    {
                        if (prob > ActiveReasonList[j].Probability)
                        {
                            insertIndex = j;
                            break;
                        }
                    }
                    ActiveReasonList.Insert(insertIndex, RebellionRiskFactorView.Get(allReasons[i], starSystem));
                }
            }

            // now find all event risks
            var events = starSystem.Get<SystemRebellionComponent>().ChangeEventList;
            for (int i = 0; i < events.Count; i++)
            {
                // Events whose current probability is exactly zero are neither summed nor listed.
                if (events[i].GetProbability() != 0)
                {
                    float prob = events[i].GetProbability();
                    totalRisk += prob;

                    // insert into list sorted from descending of probability
                    int insertIndex = ActiveReasonList.Count;
                    for (int j = 0; j < ActiveReasonList.Count; j++)
                    {
                        if (prob > ActiveReasonList[j].Probability)
                        {
                            insertIndex = j;
                            break;
                        }
                    }
                    ActiveReasonList.Insert(insertIndex, RebellionRiskFactorView.Get(events[i]));
                }
            }

            // Totals below 0.05%, including negative totals, count as zero. The label then reads
            // 0.00% and "Never", which also avoids dividing by zero below.
            if (totalRisk<5e-4f)
            {
                totalRisk = 0;
			}

            LazyText text;
            if (totalRisk == 0)
            {
                text = LazyText.Get("Chance: <pv>" + (totalRisk * 100).ToString("n2") + "%</pv> next turn");
                text.Append(Environment.NewLine+"i.e. Never");
            }
            else
            {
                text = LazyText.Get("Chance: <nv>" + (totalRisk*100).ToString("n2") + "%</nv> next turn");
                // Example: a total of 0.03 shows 3.00% and 1/0.03 ≈ 33.3, which rounds to 33,
                // giving "1 in ~33". Math.Max keeps the count at least 1 when the total exceeds 1.
                int turns = Math.Max(1,
                                     (int)
                                     Math.Round(
                                         ExtraMath.RoundToSignificantDigits(1/totalRisk,
                                                                            2)));
                text.Append(Environment.NewLine+"or ").AppendNeutral("1").Append(" in ~").AppendNeutral(turns);
            }
            RiskLabel.SetText(text);
            // The list is passed as both the data and the context, so each row can find its own
            // index for shading.
            FactorListControl.SetData(ActiveReasonList, ActiveReasonList);
        }

        class FactorItem : ListItemSubController<RebellionRiskFactorView>
        {
            const float RiskLabelWidth = 64;
            public const float CellHeight = 44;
            ImageSubController RowBack;
            LabelSubController RiskLabel;
            LabelSubController ReasonLabel;
            public override void Initialize()
            {
                // The background fills the whole cell. The risk percentage takes the left 64 units
                // and the reason text takes the rest.
                RowBack = AddImage(new UIRect(0, 0, Size));
                var riskLabelRect = new UIRect(0, 0, RiskLabelWidth, CellHeight);
                RiskLabel = AddLabel(riskLabelRect, TextType.RevisedDefault, TextAdjustment.Left);
                RiskLabel.SetMargin(4);

                var reasonLabelRect = new UIRect(RiskLabelWidth, 0, Size.Width - RiskLabelWidth, CellHeight);
                ReasonLabel = AddLabel(reasonLabelRect, TextType.RevisedDefault, TextAdjustment.Left);
                ReasonLabel.SetMargin(4);
            }

            public override void Update(object context, RebellionRiskFactorView factor)
            {
                var reasons = context as List<RebellionRiskFactorView>;
                // The row position, found with IndexOf, sets the shading: even rows are
                // transparent and odd rows use half-opacity TextBox colour.
                if (reasons.IndexOf(factor) % 2 == 0)
                {
                    RowBack.SetColor(RGBColors.Transparent);
                }
                else
                {
                    RowBack.SetColor(new RGBColor(ColorLibrary.TextBox, 0.5f));
                }
                var score = LazyText.Get();
                var prob = factor.Probability;
                // Negative values, which lower the risk, use <pv>. Zero uses <v> and positive
                // values use <nv>, matching the tags on the header total.
                if (prob < 0)
                {
                    score.Append("<pv>" + (prob * 100).ToString("n2") + "%</pv>");
                }
                else if (prob == 0)
                {
                    score.Append("<v>" + (prob * 100).ToString("n2") + "%</v>");
                }
                else
                {
                    score.Append("<nv>" + (prob * 100).ToString("n2") + "%</nv>");
                }
                RiskLabel.SetText(score);
                ReasonLabel.SetText(factor.Summary);
                if (factor.Description == null)
                {
                    ClearTooltip(ReasonLabel);
                }
                    SetTooltip(ReasonLabel, factor.Description);
            }
        }
    }
}

/*
 * Builds a sub-panel for a character that lists justice charges, grievances, crimes and favours in
 * six fixed sections. Update pulls each source from ChargingDom, the character's CharacterCharging
 * component and MoralityDom. It flattens them into a single list of ListRow records, each a
 * section header or an item tagged with a string row type, and hands that list to JusticeList.
 * JusticeList maps each row type to one of three cell controllers: a header label, a charge cell
 * with two character cards, or a social-debt cell with one card. Cells build their controls once
 * in Initialize and refill them on every Update. The row-type constants are the only contract
 * linking the list builder to the cells.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    /// <summary>
    /// The attributes tie this panel to Character entities and order it relative to five other
    /// panels.
    /// </summary>
    [CanBeShownFor(typeof(Character))]
    [Before(typeof(RevisedHistoryPanel))]
    [Before(typeof(CharacterClaimsPanel))]
    [Before(typeof(RelationshipsPanel))]
    [Before(typeof(CharacterInheritancePanel))]
    [Before(typeof(SecretsPanel))]
    internal class JusticePanel : EntitySubPanelSubController
    {
        #region Constants

        /// <summary>
        /// Passed to AddList in Initialize as the spacing argument for the list of cells.
        /// </summary>
        private const float CellSpacing = 8f;

        /// <summary>
        /// Row types come in header and item pairs, one pair per section. The strings are only
        /// compared with each other, so they only need to be distinct. Adding a section means
        /// adding a pair here, a block in Update, a branch in GetCellType and a branch in
        /// HeaderRowListViewItem.Update.
        /// </summary>
        private const string ChargesResponsibleForHeaderRowType = "ChargesResponsibleFor";
        private const string ChargesResponsibleForItemRowType = "ChargeResponsibility";
        private const string ChargesMadeHeaderRowType = "ChargesMade";
        private const string ChargesMadeItemRowType = "ChargeMade";
        private const string CrimesAgainstHeaderRowType = "CrimesAgainstHeader";
        private const string CrimesAgainstItemRowType = "CrimeAgainst";
        private const string CrimesCommittedHeaderRowType = "CrimesCommittedHeader";
        private const string CrimesCommittedItemRowType = "CrimeCommitted";
        private const string FavoursBankedHeaderRowType = "FavoursBankedHeader";
        private const string FavoursBankedItemRowType = "FavourBanked";
        private const string FavoursOwedHeaderRowType = "FavoursOwedHeader";
        private const string FavoursOwedItemRowType = "FavourOwed";

        #endregion

        #region Static Properties

        /// <summary>
        /// Set once in Initialize and set again in Update, where a tooltip built from the current
        /// entity is added.
        /// </summary>
        private static readonly LazyText TitleText = LazyText.Get("Justice and Social Debt");

        private static readonly LazyText HelpText = LazyText.Get
                ("Some actions have moral consequences.  Society remembers who has wronged whom, and who owes what to whom." + Environment.NewLine + Environment.NewLine
               + "This panel shows the list of crimes, grievances, and favours that are widely known." + Environment.NewLine + Environment.NewLine
               + "Powerful individuals can be charged to punish criminals; such requests will also be shown here."
               + "  If you are charged to deliver justice, it may be a crime for you to ignore it - this is indicated by a red hourglass in the bottom right of the request.");

        #endregion

        #region Instance Fields

        /// <summary>
        /// The same instance is cleared and refilled on each Update and then passed to
        /// JusticeListControl.SetData.
        /// </summary>
        private List<ListRow> CellDataList = new List<ListRow>();

        /// <summary>
        /// Both domains are fetched in Initialize and used in Update, so Initialize must run before
        /// the first Update.
        /// </summary>
        private MoralityDom MoralityDom;
        private ChargingDom ChargingDom;
        #endregion

        /// <summary>
        /// Assigned inside the AddList call in Initialize, so it refers to the same control that
        /// was added to the panel.
        /// </summary>
        private JusticeList JusticeListControl;

        #region Class Methods

        /// <summary>
        /// Lays out a one-pixel divider and the scrolling list. For example, with a DrawArea of 300
        /// by 400, the list rect is 326 by 399, each cell is 306 by 72, and the divider is 306
        /// wide, matching the cell width.
        /// </summary>
        public override void Initialize()
        {
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
            this.ChargingDom = this.Game.Domains.Get<ChargingDom>();

            this.SetTitle(TitleText);
            this.SetHelpText(HelpText);

            var areaUIRect = new UIRect(0, 0, this.DrawArea.Width + 26f, this.DrawArea.Height - 1);
            // The cell height of 72 equals ReciprocalActListViewItem.CellHeight, which both item
            // cells use to size their contents.
            var cellSize = new UISize(this.DrawArea.Width + 6f, 72);
            // The divider's width is areaUIRect.Width - 20, which works out to DrawArea.Width + 6,
            // the same as the cell width.
            this.AddImage(new UIRect(0, areaUIRect.Top, areaUIRect.Width - 20f, 1))
                .SetColor(RGBColor.FromHex("#156357"));

            this.AddList(this.JusticeListControl = new JusticeList(this.Game, cellSize),
                         areaUIRect,
                         CellSpacing);
        }

        /// <summary>
        /// Rebuilds the whole row list from the current state of the domains each time it is
        /// called. Sections appear in a fixed order and only when non-empty. For example, one
        /// responsible-for charge covering two crimes plus three grievances gives seven rows:
        /// header, item, item, header, item, item, item.
        /// </summary>
        protected override void Update(object entity)
        {
            this.SetTitle(TitleText, this.Game.GetText("Panel.Justice.Title.Tooltip", entity), "morality");
            var character = entity as Character;
            this.SetSubTitle(LazyText.Get(character));
            // Charges with a Strength of zero or below are dropped. Where is deferred, so the Any
            // check and the foreach each run the filter over the source.
            IEnumerable<JusticeCharge> chargesResponsible = this.ChargingDom.GetChargesResponsibleFor(character).Where(c => c.Strength > 0);
            // Charges this character has made are read from its own CharacterCharging component,
            // not from ChargingDom.
            IEnumerable<JusticeCharge> chargesMade = character.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components.CharacterCharging>().ChargesMade.Where(c => c.Strength > 0);
            // These four collections are disposed when the block ends. The rows keep only the
            // elements read from them.
            using (var crimesAgainst = this.MoralityDom.GetCrimesThatCanBeRevengedBy(character))
            using (var crimesCommitted = this.MoralityDom.GetCrimesAccountableFor(character))
            using (var favoursBanked = this.MoralityDom.GetFavoursThatCanBeCalledInBy(character))
            using (var favoursOwedTo = this.MoralityDom.GetFavoursWhichCanBeReturnedBy(character))
            {
                // Clearing inside the using block means the list never mixes rows from two
                // different entities.
                this.CellDataList.Clear();

                // A header is added only when its section has at least one item. A character with
                // nothing in any section ends up with an empty list.
                if (chargesResponsible.Any())
                {
                    this.CellDataList.Add(new ListRow(ChargesResponsibleForHeaderRowType));

                    // Each crime covered by a charge becomes its own row carrying both that crime
                    // and the shared charge. The crime collection is disposed after each charge.
                    foreach (JusticeCharge justiceCharge in chargesResponsible)
                    using (var crimes = justiceCharge.GetCrimes())
                    {
                        for (int i = 0; i < crimes.Count; i++)
                        {
                            this.CellDataList.Add(new ListRow(ChargesResponsibleForItemRowType, crimes[i], justiceCharge));
                        }
                    }
                }

                // Same shape as the section above. The item row type is what later tells the cell
                // which party to show first.
                if (chargesMade.Any())
                {
                    this.CellDataList.Add(new ListRow(ChargesMadeHeaderRowType));

                    foreach (JusticeCharge justiceCharge in chargesMade)
                    using (var crimes = justiceCharge.GetCrimes())
                    {
                        for (int i = 0; i < crimes.Count; i++)
                        {
                            this.CellDataList.Add(new ListRow(ChargesMadeItemRowType, crimes[i], justiceCharge));
                        }
                    }
                }

                // The four social-debt sections pass no JusticeCharge, so their rows have a null
                // charge. They are routed only to ReciprocalActListViewItem, which never reads it.
                if (crimesAgainst.Count > 0)
                {
                    this.CellDataList.Add(new ListRow(CrimesAgainstHeaderRowType));
                    for (int i = 0; i < crimesAgainst.Count; i++)
                    {
                        this.CellDataList.Add(new ListRow(CrimesAgainstItemRowType, crimesAgainst[i]));
                    }
                }

                if (crimesCommitted.Count > 0)
                {
                    this.CellDataList.Add(new ListRow(CrimesCommittedHeaderRowType));
                    for (int i = 0; i < crimesCommitted.Count; i++)
                    {
                        this.CellDataList.Add(new ListRow(CrimesCommittedItemRowType, crimesCommitted[i]));
                    }
                }

                if (favoursBanked.Count > 0)
                {
                    this.CellDataList.Add(new ListRow(FavoursBankedHeaderRowType));
                    for (int i = 0; i < favoursBanked.Count; i++)
                    {
                        this.CellDataList.Add(new ListRow(FavoursBankedItemRowType, favoursBanked[i]));
                    }
                }

                if (favoursOwedTo.Count > 0)
                {
                    this.CellDataList.Add(new ListRow(FavoursOwedHeaderRowType));
                    for (int i = 0; i < favoursOwedTo.Count; i++)
                    {
                        this.CellDataList.Add(new ListRow(FavoursOwedItemRowType, favoursOwedTo[i]));
                    }
                }

                // The character is passed as context alongside the rows.
                this.JusticeListControl.SetData(this.CellDataList, character);
            }
        }

        #endregion
        /// <summary>
        /// Chooses the cell controller type for each row from its RowType string.
        /// </summary>
        private class JusticeList : ListSubController<ListRow>
        {
            public JusticeList(Game game, UISize cellSize)
                : base(game, cellSize)
            {
            }

            /// <summary>
            /// Headers map to HeaderRowListViewItem, and the two charge item types map to
            /// ChargeRelatedReciprocalActListViewItem. Every other row type, including the four
            /// social-debt items and any unknown string, falls through to
            /// ReciprocalActListViewItem.
            /// </summary>
            public override Type GetCellType(int index)
            {
                string rowType = this.GetCellData(index).RowType;
                if (   rowType == ChargesResponsibleForHeaderRowType
                    || rowType == ChargesMadeHeaderRowType
                    || rowType == CrimesAgainstHeaderRowType
                    || rowType == CrimesCommittedHeaderRowType
                    || rowType == FavoursBankedHeaderRowType
                    || rowType == FavoursOwedHeaderRowType)
                {
                    return typeof(HeaderRowListViewItem);
                }

                if (   rowType == ChargesResponsibleForItemRowType
                    || rowType == ChargesMadeItemRowType)
                {
                    return typeof(ChargeRelatedReciprocalActListViewItem);
                }

                return typeof(ReciprocalActListViewItem);
            }
        }

        /// <summary>
        /// A row record with read-only fields. Header rows set only RowType. Social-debt rows add
        /// SocialDebt, and charge rows also set JusticeCharge.
        /// </summary>
        private class ListRow
        {
            public readonly string RowType;

            public readonly SocialDebt SocialDebt;

            public readonly JusticeCharge JusticeCharge;

            public ListRow(string rowType, SocialDebt socialDebt = null, JusticeCharge justiceCharge = null)
            {
                this.RowType = rowType;
                this.SocialDebt = socialDebt;
                this.JusticeCharge = justiceCharge;
            }
        }

        /// <summary>
        /// Renders a section title and its tooltip across the full width of a cell.
        /// </summary>
        private class HeaderRowListViewItem : ListItemSubController<ListRow>
        {
            private LabelSubController HeaderLabel;

            public override void Initialize()
            {
                // The label covers the whole cell with a 4-unit margin.
                this.HeaderLabel = this.AddLabel(new UIRect(this.Size), TextType.SmallTitle, TextAdjustment.Left);
                this.HeaderLabel.SetColor(ColorLibrary.Header);
                this.HeaderLabel.SetMargin(4);
            }

            /// <summary>
            /// Each header text begins with a newline, which puts a blank line above the title
            /// inside the 72-high cell. Tooltip text is looked up from Parameters by a per-section
            /// key.
            /// </summary>
            public override void Update(object context, ListRow cellData)
            {
                if (cellData.RowType == ChargesResponsibleForHeaderRowType)
                {
                    this.HeaderLabel.SetText(LazyText.Get(Environment.NewLine + "RESPONSIBLE TO DELIVER JUSTICE"));
                    this.SetTooltip(this.HeaderLabel, LazyText.Get(Parameters.GetString("Morality.JusticePanel.ChargeResponsible.Tooltip")));
                }
                else if (cellData.RowType == ChargesMadeHeaderRowType)
                {
                    this.HeaderLabel.SetText(LazyText.Get(Environment.NewLine + "ASKED FOR JUSTICE"));
                    this.SetTooltip(this.HeaderLabel, LazyText.Get(Parameters.GetString("Morality.JusticePanel.ChargeMade.Tooltip")));
                }
                else if (cellData.RowType == CrimesAgainstHeaderRowType)
                {
                    this.HeaderLabel.SetText(LazyText.Get(Environment.NewLine + "GRIEVANCES"));
                    this.SetTooltip(this.HeaderLabel, LazyText.Get(Parameters.GetString("Morality.JusticePanel.Grievances.Tooltip")));
                }
                else if (cellData.RowType == CrimesCommittedHeaderRowType)
                {
                    this.HeaderLabel.SetText(LazyText.Get(Environment.NewLine + "CRIMES ACCOUNTABLE FOR"));
                    this.SetTooltip(this.HeaderLabel, LazyText.Get(Parameters.GetString("Morality.JusticePanel.Crimes.Tooltip")));
                }
                else if (cellData.RowType == FavoursBankedHeaderRowType)
                {
                    this.HeaderLabel.SetText(LazyText.Get(Environment.NewLine + "FAVOURS BANKED"));
                    this.SetTooltip(this.HeaderLabel, LazyText.Get(Parameters.GetString("Morality.JusticePanel.FavoursBanked.Tooltip")));
                }
                else if (cellData.RowType == FavoursOwedHeaderRowType)
                {
                    this.HeaderLabel.SetText(LazyText.Get(Environment.NewLine + "FAVOURS OWED"));
                    this.SetTooltip(this.HeaderLabel, LazyText.Get(Parameters.GetString("Morality.JusticePanel.FavoursOwed.Tooltip")));
                }
                else
                {
                    // Cells are reused, so a row type that is not a header resets both the text
                    // and the tooltip rather than leaving the previous row's values.
                    this.HeaderLabel.SetText(LazyText.Get(null));
                    this.ClearTooltip(this.HeaderLabel);
                }
            }
        }

        /// <summary>
        /// Renders one social debt (a grievance, a crime, a banked favour or an owed favour) with
        /// one character card, a summary, strength icons, conspirator details and years until it
        /// expires.
        /// </summary>
        private class ReciprocalActListViewItem : ListItemSubController<ListRow>
        {
            #region Constants

            /// <summary>
            /// The card is 81 wide and a full cell high, at the left edge of the cell.
            /// </summary>
            private static readonly UISize CardSize = new UISize(81, CellHeight);
            private static readonly UIRect CharacterCardRect = new UIRect(0, 0, CardSize.Width, CardSize.Height);
            private static readonly UISize Spacing = new UISize(6, 4);
            private static readonly float StrengthPanelHeight = 18;
            /// <summary>
            /// 72 minus the 18-high top strip leaves 54 for the summary area.
            /// </summary>
            private static readonly float SummaryLabelHeight = CardSize.Height - StrengthPanelHeight;
            private static readonly float YearsLeftLabelWidth = 48;

            /// <summary>
            /// A const, so the static fields above can use it whatever their textual order.
            /// ChargeRelatedReciprocalActListViewItem and the cell size in JusticePanel.Initialize
            /// rely on the same 72.
            /// </summary>
            public const float CellHeight = 72f;

            #endregion

            /// <summary>
            /// A pool of icon images that only grows. Update reuses, adds or hides entries so the
            /// number of visible icons matches the strength of the current row.
            /// </summary>
            private List<ImageSubController> MoralIconList = new List<ImageSubController>();

            private UIRect StrengthPanelRect;

            private CharacterCardSubController CharacterCard;
            private LabelSubController SummaryLabel;

            private PanelSubController StrengthPanel;
            private ImageSubController YearsLeftImage;
            private LabelSubController YearsLeftLabel;

            private ImageSubController ConspiratorsImage;

            /// <summary>
            /// Holds the single conspirator for the click handler. It is null when a row has no
            /// conspirators or several.
            /// </summary>
            private Character Conspirator;

            #region Class Methods

            /// <summary>
            /// Places a top strip (conspirator icon, strength icons, years label, hourglass) and a
            /// summary box under it, to the right of the card. For a cell 306 wide, the summary box
            /// sits at x 87, y 22, size 219 by 50. The conspirator icon is at x 87, the hourglass
            /// at x 288, the years label at x 240 with width 48, and the strength panel at x 111
            /// with width 177.
            /// </summary>
            public override void Initialize()
            {
                this.CharacterCard = this.AddCharacterCard(CharacterCardRect);
                var rightRect = new UIRect(CharacterCardRect.Right + Spacing.Width,
                                           StrengthPanelHeight + Spacing.Height,
                                           this.Size.Width - CharacterCardRect.Right - Spacing.Width,
                                           SummaryLabelHeight - Spacing.Height);
                this.AddImage(rightRect).SetColor(ColorLibrary.Background);
                this.SummaryLabel = this.AddLabel(rightRect, textAdjustment: TextAdjustment.TopLeft);
                this.SummaryLabel.SetMargin(4);

                var conspiratorsRect = new UIRect(CharacterCardRect.Right + Spacing.Width,
                                                  0,
                                                  StrengthPanelHeight,
                                                  StrengthPanelHeight);
                this.ConspiratorsImage = this.AddImage(conspiratorsRect);
                this.ConspiratorsImage.SetImage(new SimpleImageRef("people", ColorLibrary.UIImportant));
                // Subscribed once here. Because cells are reused, the handler reads the
                // Conspirator field that Update last set.
                this.ConspiratorsImage.Clicked += this.ConspiratorsImage_Clicked;

                var eggTimerRect = new UIRect(this.Size.Width - StrengthPanelHeight,
                                              0,
                                              StrengthPanelHeight,
                                              StrengthPanelHeight);
                this.YearsLeftImage = this.AddImage(eggTimerRect);
                this.YearsLeftImage.SetImage(new SimpleImageRef("eggtimer"));
                this.SetTooltip(this.YearsLeftImage, LazyText.Get("Years remaining before this is forgotten"));
                var yearsLeftRect = new UIRect(eggTimerRect.Left - YearsLeftLabelWidth,
                                               0,
                                               YearsLeftLabelWidth,
                                               StrengthPanelHeight);
                this.YearsLeftLabel = this.AddLabel(yearsLeftRect, textAdjustment: TextAdjustment.Center);

                this.StrengthPanelRect = new UIRect(conspiratorsRect.Right + Spacing.Width,
                                                    0,
                                                    eggTimerRect.Left - conspiratorsRect.Right - Spacing.Width,
                                                    StrengthPanelHeight);
                this.StrengthPanel = this.AddPanel(this.StrengthPanelRect);
            }

            /// <summary>
            /// Chooses which party the card shows from the row type. Grievances and owed favours
            /// show the Actor. Crimes committed and banked favours show the TargetCharacter.
            /// </summary>
            public override void Update(object context, ListRow cellData)
            {
                IImage image = null;
                if (cellData.RowType == CrimesAgainstItemRowType)
                {
                    this.CharacterCard.SetCharacter(cellData.SocialDebt.Actor);
                    image = MoralRule.CrimeIcon;
                }
                else if (cellData.RowType == CrimesCommittedItemRowType)
                {
                    this.CharacterCard.SetCharacter(cellData.SocialDebt.TargetCharacter);
                    image = MoralRule.CrimeIcon;
                }
                else if (cellData.RowType == FavoursBankedItemRowType)
                {
                    this.CharacterCard.SetCharacter(cellData.SocialDebt.TargetCharacter);
                    image = MoralRule.FavourIcon;
                }
                else if (cellData.RowType == FavoursOwedItemRowType)
                {
                    this.CharacterCard.SetCharacter(cellData.SocialDebt.Actor);
                    image = MoralRule.FavourIcon;
                }

                // The summary text comes from the SocialDebt itself, with its first letter
                // upper-cased.
                LazyText summaryText = LazyText.Get(cellData.SocialDebt);
                summaryText.UpperFirst();
                this.SummaryLabel.SetText(summaryText);

                // Strength can be negative, so its magnitude sets the icon count. Icons are 16
                // wide but spaced at most 10 apart, and closer when many must fit. With a 177-wide
                // panel, strength 3 gives spacing 10, while strength 20 gives 161 / 20 = 8.05, so
                // the last icon ends at 168.95. At strength 0 the float division yields infinity,
                // Min returns 10, and only the hide loop runs.
                int strength = Math.Abs(cellData.SocialDebt.Strength);
                float width = Math.Min(10, (this.StrengthPanelRect.Width - 16f) / strength);
                // Reused icons are repositioned because the spacing differs from row to row.
                for (int i = 0; i < Math.Min(strength, this.MoralIconList.Count); i++)
                {
                    this.MoralIconList[i].SetActive(true);
                    this.MoralIconList[i].SetImage(image);
                    this.MoralIconList[i].Rect = new UIRect(i * width, 0, 16f, 16f);
                }

                // This runs only when strength exceeds the pool size. It starts at the current
                // Count, so each Add puts the new icon at index i before it is read back.
                for (int i = Math.Min(strength, this.MoralIconList.Count); i < strength; i++)
                {
                    this.MoralIconList.Add(this.StrengthPanel.AddImage(new UIRect(i * width, 0, 16f, 16f)));
                    this.MoralIconList[i].SetImage(image);
                }

                // Extra icons stay in the pool hidden, so a later row with a higher strength can
                // reuse them.
                for (int i = strength; i < this.MoralIconList.Count; i++)
                {
                    this.MoralIconList[i].SetActive(false);
                }

                // Reset first so a conspirator from the row this cell showed before cannot be
                // clicked.
                this.Conspirator = null;
                // Conspirators is counted here and then enumerated again by First or foreach
                // below.
                int conspirators = cellData.SocialDebt.Conspirators.Count();
                if (conspirators == 0)
                {
                    this.ConspiratorsImage.SetActive(false);
                }
                else
                {
                    this.ConspiratorsImage.SetActive(true);

                    LazyText tooltip;
                    // With exactly one conspirator, the wording depends on whether they are alive.
                    // Their remaining justification is then read from their CharacterCharging
                    // against the debt's Actor. For example, a value of -2 gives two CrimeElement
                    // symbols.
                    if (conspirators == 1)
                    {
                        this.Conspirator = cellData.SocialDebt.Conspirators.First();
                        if (this.Conspirator.IsAlive())
                        {
                            tooltip = LazyText.Get(this.Conspirator, " is implicated in this crime, and cannot be charged to deliver justice against it");
                        }
                        else
                        {
                            tooltip = LazyText.Get(this.Conspirator, " was implicated in this crime");
                        }

                        int unpunishableStrength = Math.Abs(this.Conspirator.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components.CharacterCharging>().GetUnpunishedImplicitCrime(cellData.SocialDebt, cellData.SocialDebt.Actor));

                        if (unpunishableStrength > 0)
                        {
                            tooltip.Append(Environment.NewLine + Environment.NewLine, cellData.SocialDebt.Actor, " has a justification of (");
                            for (int i = 0; i < unpunishableStrength; i++)
                            {
                                tooltip.Append(MoralRule.CrimeElement);
                            }

                            tooltip.Append(") remaining in their actions against ", this.Conspirator);
                        }
                    }
                    else
                    {
                        tooltip = LazyText.Get("The following characters are implicated in this crime, and cannot be charged to deliver justice against it.  ", cellData.SocialDebt.Actor, " may have the ability to justify punishing them on this basis." + Environment.NewLine);
                        foreach (Character conspirator in cellData.SocialDebt.Conspirators)
                        {
                            tooltip.Append(Environment.NewLine + " - ", conspirator);

                            if (!conspirator.IsAlive())
                            {
                                tooltip.Append(" (Dead)");
                            }
                            else
                            {
                                int unpunishableStrength = Math.Abs(conspirator.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components.CharacterCharging>().GetUnpunishedImplicitCrime(cellData.SocialDebt, cellData.SocialDebt.Actor));
                                if (unpunishableStrength == 0)
                                {
                                    tooltip.Append(" (No justification)");
                                }
                                else
                                {
                                    tooltip.Append(" (");
                                    for (int i = 0; i < unpunishableStrength; i++)
                                    {
                                        tooltip.Append(MoralRule.CrimeElement);
                                    }

                                    tooltip.Append(" justified)");
                                }
                            }
                        }
                    }

                    this.SetTooltip(this.ConspiratorsImage, tooltip);
                }

                // Ticks until expiry are converted to years and formatted to one decimal place,
                // using the same <v> tags as the other labels in this file.
                this.YearsLeftLabel.SetText(LazyText.Get("<v>", TimeDom.TicksToYears(cellData.SocialDebt.TicksToExpiry).ToString("n1"), "</v>"));
            }
            #endregion

            /// <summary>
            /// Forwards the click to UIManager.SimulateClick with the conspirator stored by the
            /// last Update.
            /// </summary>
            private void ConspiratorsImage_Clicked(object sender, PointerData e)
            {
                this.Game.UIManager.SimulateClick(this.Conspirator, e);
            }
        }

        /// <summary>
        /// Renders one crime from a justice charge with two overlapping character cards. It shows
        /// when the charge expires, what ignoring it costs, and whether the charge's RechargeTarget
        /// is implicated.
        /// </summary>
        private class ChargeRelatedReciprocalActListViewItem : ListItemSubController<ListRow>
        {
            #region Constants

            /// <summary>
            /// CardHeight is ceil(72 * 0.6) = ceil(43.2) = 44, and the card width is 44 + 44 * 16 /
            /// 128 = 49.5. The first card sits at (0, 28) and the second at (22.5, 0), so the two
            /// overlap diagonally inside a 72-by-72 square.
            /// </summary>
            private static readonly float CardHeight = (float)Math.Ceiling(ReciprocalActListViewItem.CellHeight * 0.6f);
            private static readonly UISize CardSize = new UISize(CardHeight + CardHeight * 16f / 128f, CardHeight);
            private static readonly UIRect FirstCardRect = new UIRect(0, ReciprocalActListViewItem.CellHeight - CardSize.Height, CardSize.Width, CardSize.Height);
            private static readonly UIRect SecondCardRect = new UIRect(ReciprocalActListViewItem.CellHeight - CardSize.Width, 0, CardSize.Width, CardSize.Height);
            private static readonly UISize Spacing = new UISize(6, 4);
            private static readonly float StrengthPanelHeight = 18;
            /// <summary>
            /// 72 minus the 18-high top strip leaves 54 for the summary area.
            /// </summary>
            private static readonly float SummaryLabelHeight = ReciprocalActListViewItem.CellHeight - StrengthPanelHeight;
            private static readonly float YearsLeftLabelWidth = 48;

            #endregion

            private List<ImageSubController> MoralIconList = new List<ImageSubController>();

            private ChargingDom ChargingDom;

            private UIRect StrengthPanelRect;

            private CharacterCardSubController FirstCard;
            private CharacterCardSubController SecondCard;
            private LabelSubController SummaryLabel;

            private PanelSubController StrengthPanel;
            private ImageSubController YearsLeftImage;
            private LabelSubController YearsLeftLabel;

            private ImageSubController ConspiratorsImage;

            /// <summary>
            /// Holds the charge's RechargeTarget for the click handler.
            /// </summary>
            private Character RechargeTarget;

            #region Class Methods

            /// <summary>
            /// The layout matches ReciprocalActListViewItem, except that everything is anchored at
            /// SecondCardRect.Right, which is 72, instead of the end of a single card.
            /// </summary>
            public override void Initialize()
            {
                this.ChargingDom = this.Game.Domains.Get<ChargingDom>();
                this.FirstCard = this.AddCharacterCard(FirstCardRect);
                this.SecondCard = this.AddCharacterCard(SecondCardRect);
                var rightRect = new UIRect(SecondCardRect.Right + Spacing.Width,
                                           StrengthPanelHeight + Spacing.Height,
                                           this.Size.Width - SecondCardRect.Right - Spacing.Width,
                                           SummaryLabelHeight - Spacing.Height);
                this.AddImage(rightRect).SetColor(ColorLibrary.Background);
                this.SummaryLabel = this.AddLabel(rightRect, textAdjustment: TextAdjustment.TopLeft);
                this.SummaryLabel.SetMargin(4);

                var conspiratorsRect = new UIRect(SecondCardRect.Right + Spacing.Width,
                                                   0,
                                                  StrengthPanelHeight,
                                                  StrengthPanelHeight);
                this.ConspiratorsImage = this.AddImage(conspiratorsRect);
                this.ConspiratorsImage.SetImage(new SimpleImageRef("people", ColorLibrary.UIImportant));
                this.ConspiratorsImage.Clicked += this.ConspiratorsImage_Clicked;

                var eggTimerRect = new UIRect(this.Size.Width - StrengthPanelHeight,
                                              0,
                                              StrengthPanelHeight,
                                              StrengthPanelHeight);
                this.YearsLeftImage = this.AddImage(eggTimerRect);
                this.YearsLeftImage.SetImage(new SimpleImageRef("eggtimer"));
                this.SetTooltip(this.YearsLeftImage, LazyText.Get("Years remaining before this is forgotten"));
                var yearsLeftRect = new UIRect(eggTimerRect.Left - YearsLeftLabelWidth,
                                               0,
                                               YearsLeftLabelWidth,
                                               StrengthPanelHeight);
                this.YearsLeftLabel = this.AddLabel(yearsLeftRect, textAdjustment: TextAdjustment.Center);

                this.StrengthPanelRect = new UIRect(conspiratorsRect.Right + Spacing.Width,
                                                    0,
                                                    eggTimerRect.Left - conspiratorsRect.Right - Spacing.Width,
                                                    StrengthPanelHeight);
                this.StrengthPanel = this.AddPanel(this.StrengthPanelRect);
            }

            /// <summary>
            /// For charges the character made, the executor is shown first. For charges the
            /// character must deliver, the victim is shown first. The second card is always the
            /// debt's Actor.
            /// </summary>
            public override void Update(object context, ListRow cellData)
            {
                LazyText summaryText;
                if (cellData.RowType == ChargesMadeItemRowType)
                {
                    this.FirstCard.SetCharacter(cellData.JusticeCharge.Executor);
                    this.SecondCard.SetCharacter(cellData.SocialDebt.Actor);
                    summaryText = LazyText.Get("From ", cellData.JusticeCharge.Executor, ", for ", cellData.SocialDebt);
                }
                else
                {
                    this.FirstCard.SetCharacter(cellData.JusticeCharge.Victim);
                    this.SecondCard.SetCharacter(cellData.SocialDebt.Actor);
                    summaryText = LazyText.Get("Charged by ", cellData.JusticeCharge.Victim, ", for ", cellData.SocialDebt);
                }

                this.SummaryLabel.SetText(summaryText);

                // Same icon pooling and spacing as in ReciprocalActListViewItem, but always with
                // the crime icon.
                int strength = Math.Abs(cellData.SocialDebt.Strength);
                float width = Math.Min(10, (this.StrengthPanelRect.Width - 16f) / strength);
                for (int i = 0; i < Math.Min(strength, this.MoralIconList.Count); i++)
                {
                    this.MoralIconList[i].SetActive(true);
                    this.MoralIconList[i].SetImage(MoralRule.CrimeIcon);
                    this.MoralIconList[i].Rect = new UIRect(i * width, 0, 16f, 16f);
                }

                for (int i = Math.Min(strength, this.MoralIconList.Count); i < strength; i++)
                {
                    this.MoralIconList.Add(this.StrengthPanel.AddImage(new UIRect(i * width, 0, 16f, 16f)));
                    this.MoralIconList[i].SetImage(MoralRule.CrimeIcon);
                }

                for (int i = strength; i < this.MoralIconList.Count; i++)
                {
                    this.MoralIconList[i].SetActive(false);
                }

                // The hourglass colour, years label and tooltip depend on the charge's state:
                // forwarded, carrying no penalty for ignoring it, or carrying one. Within each of
                // the last two, a charge at zero ticks and blocked by war shows "??" with war
                // wording instead of a year count. Every branch sets the colour, so a reused cell
                // never keeps the previous row's colour.
                LazyText tooltip;
                if (cellData.JusticeCharge.HasBeenForwarded)
                {
                    this.YearsLeftImage.SetColor(RGBColors.White);
                    this.YearsLeftLabel.SetText(LazyText.Get("<v>??</v>"));
                    tooltip = LazyText.Get(cellData.JusticeCharge.Executor, " has actioned this charge.  If the opportunity arises, they may still punish ", cellData.JusticeCharge.Criminal, " directly until the charge expires, but they have formally delegated their responsibility to do so.");
                }
                else if (cellData.JusticeCharge.IgnoreCrimeStrength == 0)
                {
                    if (cellData.JusticeCharge.TicksToExpiry == 0 && cellData.JusticeCharge.IsBlockedByWar)
                    {
                        this.YearsLeftImage.SetColor(RGBColors.White);
                        this.YearsLeftLabel.SetText(LazyText.Get("<v>??</v>"));

                        tooltip = LazyText.Get("This charge will expire when the war between ", cellData.JusticeCharge.ResponsibleHouse.GetFaction(), " and ", cellData.JusticeCharge.Criminal.GetFaction(), " ends" + Environment.NewLine + Environment.NewLine, cellData.JusticeCharge.Executor, " can take advantage of the charge to punish ", cellData.JusticeCharge.Criminal, " until it expires, but they will not draw widespread disapproval if they leave them unpunished");
                    }
                    else
                    {
                        this.YearsLeftImage.SetColor(RGBColors.White);
                        this.YearsLeftLabel.SetText(LazyText.Get("<v>", TimeDom.TicksToYears(cellData.JusticeCharge.TicksToExpiry).ToString("n1"), "</v>"));

                        tooltip = LazyText.Get("Years left until the charge expires" + Environment.NewLine + Environment.NewLine, cellData.JusticeCharge.Executor, " can take advantage of the charge to punish ", cellData.JusticeCharge.Criminal, " until it expires, but they will not draw widespread disapproval if they leave them unpunished");
                    }
                }
                else
                {
                    if (cellData.JusticeCharge.TicksToExpiry == 0 && cellData.JusticeCharge.IsBlockedByWar)
                    {
                        this.YearsLeftImage.SetColor(ColorLibrary.Negative);
                        this.YearsLeftLabel.SetText(LazyText.Get("<v>??</v>"));
                        tooltip = LazyText.Get("This charge will expire when the war between ", cellData.JusticeCharge.ResponsibleHouse.GetFaction(), " and ", cellData.JusticeCharge.Criminal.GetFaction(), " ends" + Environment.NewLine + Environment.NewLine + "When it expires, ", cellData.JusticeCharge.Executor, " will be considered to have ignored their public responsibility to deliver justice" + Environment.NewLine + Environment.NewLine + "This is an immoral act generating ");
                        for (int i = 0; i < Math.Abs(cellData.JusticeCharge.IgnoreCrimeStrength); i++)
                        {
                            tooltip.Append(MoralRule.CrimeElement);
                        }

                        tooltip.Append(" (across all of ", cellData.JusticeCharge.Criminal, "'s crimes that ", cellData.JusticeCharge.Victim, " has requested justice for)");
                    }
                    else
                    {
                        this.YearsLeftImage.SetColor(ColorLibrary.Negative);
                        this.YearsLeftLabel.SetText(LazyText.Get("<v>", TimeDom.TicksToYears(cellData.JusticeCharge.TicksToExpiry).ToString("n1"), "</v>"));
                        tooltip = LazyText.Get("Years remaining before ", cellData.JusticeCharge.Executor, " is considered to have ignored their public responsibility to deliver justice" + Environment.NewLine + Environment.NewLine + "This is an immoral act generating ");
                        for (int i = 0; i < Math.Abs(cellData.JusticeCharge.IgnoreCrimeStrength); i++)
                        {
                            tooltip.Append(MoralRule.CrimeElement);
                        }

                        tooltip.Append(" (across all of ", cellData.JusticeCharge.Criminal, "'s crimes that ", cellData.JusticeCharge.Victim, " has requested justice for)");
                    }
                }

                this.SetTooltip(this.YearsLeftImage, tooltip);

                // Stored for ConspiratorsImage_Clicked before the check below, so the click target
                // always matches the current row.
                this.RechargeTarget = cellData.JusticeCharge.RechargeTarget;

                // The conspirator icon shows only when the RechargeTarget is implicated in this
                // crime. The remaining justification is measured against the charge's Executor
                // rather than the debt's Actor.
                if (cellData.SocialDebt.IsConspirator(this.RechargeTarget))
                {
                    this.ConspiratorsImage.SetActive(true);
                    tooltip = LazyText.Get(cellData.JusticeCharge.Executor, " is hampered in delivering justice for this crime because ", this.RechargeTarget, " is implicated in it.  They will not draw widespread disapproval if this crime is unpunished.");
                    int unpunishableStrength = Math.Abs(cellData.JusticeCharge.RechargeTarget.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components.CharacterCharging>().GetUnpunishedImplicitCrime(cellData.SocialDebt, cellData.JusticeCharge.Executor));

                    if (unpunishableStrength > 0)
                    {
                        tooltip.Append(Environment.NewLine + Environment.NewLine + "However this provides a justification to punish ", cellData.JusticeCharge.RechargeTarget, " up to (");
                        for (int i = 0; i < unpunishableStrength; i++)
                        {
                            tooltip.Append(MoralRule.CrimeElement);
                        }

                        tooltip.Append(") remaining");
                    }

                    this.SetTooltip(this.ConspiratorsImage, tooltip);
                }
                else
                {
                    this.ConspiratorsImage.SetActive(false);
                }
            }
            #endregion

            /// <summary>
            /// Forwards the click to UIManager.SimulateClick with the RechargeTarget stored by the
            /// last Update.
            /// </summary>
            private void ConspiratorsImage_Clicked(object sender, PointerData e)
            {
                this.Game.UIManager.SimulateClick(this.RechargeTarget, e);
            }
        }
    }
}

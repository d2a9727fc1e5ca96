/*
 * Builds the Military sub-panel for a house as one flat list of pooled rows, rebuilt on every
 * Update: a tactics header followed by one row per visible member who knows tactics (or a single
 * explanatory text row), then, for leading houses only, a wars header followed by one row per war
 * (or a text row). Initialize must run before Update, because it creates the list control and
 * fetches RolesDom. The list control maps each row's type string to a cell class, and each cell
 * class reads only the ListRow field that its row type fills in. Rows from the previous Update are
 * disposed before the new ones are built.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    [CanBeShownFor(typeof(House))]
    [Before(typeof(RevisedHistoryPanel))]
    internal class MilitaryPanel : EntitySubPanelSubController
    {
        private static readonly LazyText TitleText = LazyText.Get("Military");

        /// <summary>
        /// The header text starts with a line break, so the title sits one line lower inside its
        /// header cell than plain text would.
        /// </summary>
        private static readonly LazyText AvailableTacticsTitle =
            LazyText.Get(System.Environment.NewLine + "KNOWN COMBAT TACTICS");

        private static readonly LazyText NoAvailableTacticsText =
            LazyText.Get("No member of this house knows any combat tactics");

        private static readonly LazyText UnknownAvailableTacticsText =
            LazyText.Get("We do not know what combat tactics this house may have access to");

        private static readonly LazyText WarsTitle = LazyText.Get(System.Environment.NewLine + "WARS");

        private static readonly LazyText NoWarsText =
            LazyText.Get("This house is not currently involved in any wars");

        /// <summary>
        /// Every row, header rows included, is 80 high; the card rows also use this value to size
        /// their character card and label.
        /// </summary>
        private const float CellHeight = 80f;
        private const float CellSpacing = 8f;

        private MilitaryList MilitaryListControl;
        private RolesDom RolesDom;
        /// <summary>
        /// GetCellType compares rows against these strings; any row type other than the first three
        /// is drawn as a WarItem.
        /// </summary>
        private const string HeaderRowType = "HeaderRow";
        private const string TextItemRowType = "TextItemRow";
        private const string AvailableTacticsItemRowType = "AvailableTacticsItemRow";
        private const string WarsItemRowType = "WarsItemRow";


        public override void Initialize()
        {
            SetTitle(TitleText);
            // The frame is DrawArea.Width + 26 wide, and the separator line is 20 narrower than
            // the frame, so it is DrawArea.Width + 6 wide, the same width as each cell.
            var fullFrame = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1);
            var cellSize = new UISize(DrawArea.Width + 6, CellHeight);
            AddImage(new UIRect(0, fullFrame.Top, fullFrame.Width - 20, 1))
                .SetColor(RGBColor.FromHex("#156357"));
            AddList(MilitaryListControl = new MilitaryList(Game, cellSize),
                fullFrame, CellSpacing);
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        /// <summary>
        /// Owns the pooled ListRow objects from the last Update until the next Update disposes
        /// them; the list control reads rows from this same instance.
        /// </summary>
        private List<ListRow> CellDataList = new List<ListRow>();

        protected override void Update(object entity)
        {
            SetTitle(TitleText, Game.GetText("Panel.Military.Title.Tooltip", entity), "war");
            var house = entity.GetHouse();

            // Returns the previous entity's rows to the pool before building new ones; without it,
            // rows from earlier updates would pile up in the list.
            CellDataList.DisposeContentsAndClear();
            // The order of these calls is the on-screen order: tactics first, then wars.
            AddAvailableTacticsSection(house);

            AddWarsSection(house);


            // The house becomes the context object that WarItem.Update turns back into a faction.
            MilitaryListControl.SetData(CellDataList, house);
        }

        private void AddAvailableTacticsSection(House house)
        {
            CellDataList.Add(ListRow.Get(HeaderRowType, AvailableTacticsTitle, null, null));

            // Sized to the member count because at most every living member can qualify; it
            // collects only visible members with at least one known tactic.
            using (var availableTacticsCharacterList = PooledList<Character>.Get(house.LivingMemberList.Count))
            {
                // Set when any living member is not visible, because that member's tactics cannot
                // be shown.
                var addHasUnknownCaveat = false;
                for (var i = 0; i < house.LivingMemberList.Count; i++)
                {
                    var character = house.LivingMemberList[i];
                    if (character.IsVisible())
                    {
                        using (var tacticsList = character.Get<CharacterCombat>().GetKnownTactics())
                        {
                            if (tacticsList.Count > 0)
                            {
                                // A council member whose role is Military goes to the front, and
                                // continue skips the normal Add. When there are several such
                                // members, each one is inserted at index 0, so the last one found
                                // ends up first.
                                if (RolesDom.IsCouncilMember(character))
                                {
                                    var role = RolesDom.GetRole(character);
                                    if (role == HouseRole.Military)
                                    {
                                        availableTacticsCharacterList.Insert(0, character);
                                        continue;
                                    }
                                }

                                availableTacticsCharacterList.Add(character);
                            }
                        }
                    }
                    else
                    {
                        addHasUnknownCaveat = true;
                    }
                }

                // An unknown member takes precedence: with one hidden member and two visible
                // members who know no tactics, the row says the tactics are unknown, not that
                // nobody knows any.
                if (availableTacticsCharacterList.Count == 0)
                {
                    if (addHasUnknownCaveat)
                    {
                        CellDataList.Add(ListRow.Get(TextItemRowType, UnknownAvailableTacticsText, null, null));
                    }
                    else
                    {
                        CellDataList.Add(ListRow.Get(TextItemRowType, NoAvailableTacticsText, null, null));
                    }
                }
                else
                {
                    for (var i = 0; i < availableTacticsCharacterList.Count; i++)
                    {
                        // Only the character is stored here; AvailableTacticsListViewItem.Update
                        // fetches the tactics list again to draw it.
                        CellDataList.Add(ListRow.Get(AvailableTacticsItemRowType, null, availableTacticsCharacterList[i],
                            null));
                    }
                }
            }
        }

        private void AddWarsSection(House house)
        {
            // Houses that are not leading get no wars header at all, not even the "no wars" text.
            if (house.IsLeading())
            {
                CellDataList.Add(ListRow.Get(HeaderRowType, WarsTitle, null, null));
                // The pooled list is disposed once the rows are built; the rows keep their own
                // references to each War.
                using (var warList = house.GetFaction().Get<FactionWars>().GetAllParticipatingWars().ToPooledList())
                {
                    if (warList.Count == 0)
                    {
                        CellDataList.Add(ListRow.Get(TextItemRowType, NoWarsText, null, null));
                    }
                    else
                    {
                        for (var i = 0; i < warList.Count; i++)
                        {
                            CellDataList.Add(ListRow.Get(WarsItemRowType, null, null, warList[i]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pooled row record; the constructor is private, so rows come only from Get.
        /// </summary>
        private class ListRow : DisposablePooledObject
        {
            /// <summary>
            /// Get overwrites all four fields, so a reused pooled instance keeps no value from its
            /// earlier use; callers pass null for the fields their row type does not use.
            /// </summary>
            public static ListRow Get(string rowType, LazyText headerOrText, Character character, War war)
            {
                var listRow = Get<ListRow>(() => new ListRow());
                listRow.RowType = rowType;
                listRow.HeaderOrText = headerOrText;
                listRow.Character = character;
                listRow.War = war;
                return listRow;
            }

            public string RowType { get; private set; }
            public Character Character { get; private set; }
            public War War { get; private set; }

            public LazyText HeaderOrText { get; private set; }

            private ListRow()
            {
            }
        }

        private class HeaderRowListViewItem : ListItemSubController<ListRow>
        {
            private LabelSubController HeaderLabel;

            public override void Initialize()
            {
                HeaderLabel = AddLabel(new UIRect(Size), TextType.SmallTitle, TextAdjustment.Left);
                HeaderLabel.SetColor(ColorLibrary.Header);
                HeaderLabel.SetMargin(4);
            }

            public override void Update(object context, ListRow cellData)
            {
                HeaderLabel.SetText(cellData.HeaderOrText);
            }
        }

        private class TextRowListViewItem : ListItemSubController<ListRow>
        {
            private LabelSubController TextLabel;

            public override void Initialize()
            {
                AddImage(new UIRect(Size)).SetColor(ColorLibrary.TextBox);
                TextLabel = AddLabel(new UIRect(Size), TextType.RevisedDefault, TextAdjustment.Center);
                TextLabel.SetColor(ColorLibrary.TextNormal);
                TextLabel.SetMargin(8);
            }

            public override void Update(object context, ListRow cellData)
            {
                TextLabel.SetText(cellData.HeaderOrText);
            }
        }

        private class AvailableTacticsListViewItem : ListItemSubController<ListRow>
        {
            /// <summary>
            /// Width is Ratio times the cell height, so the card fills the full row height; with a
            /// Ratio of 0.75 the card would be 60 by 80.
            /// </summary>
            private static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio * CellHeight, CellHeight);
            private const float Spacing = 4;
            private CharacterCardSubController Card;
            private LabelSubController Label;
            private RolesDom RolesDom;

            public override void Initialize()
            {
                var cardDataRect = new UIRect(0, 0, CardSize);
                Card = AddCharacterCard(cardDataRect);
                // The label takes the rest of the cell width to the right of the card, after a
                // 4-unit gap, and is drawn over a matching background image.
                var labelDataRect = new UIRect(
                    cardDataRect.Width + Spacing, 0,
                    Size.Width - cardDataRect.Width - Spacing, CellHeight);
                AddImage(labelDataRect).SetColor(ColorLibrary.TextBox);
                Label = AddLabel(labelDataRect, TextType.RevisedDefault, TextAdjustment.TopLeft);
                Label.SetMargin(4);
                RolesDom = Game.Domains.Get<RolesDom>();
            }

            public override void Update(object context, ListRow cellData)
            {
                var character = cellData.Character;
                Card.SetCharacter(character);
                var text = LazyText.Get();
                using (var tactics = character.Get<CharacterCombat>().GetKnownTactics())
                {
                    // Uses the same test as the front-of-list ordering in
                    // AddAvailableTacticsSection, so members listed first are the ones labelled as
                    // available in every combat.
                    if (RolesDom.IsCouncilMember(character) && RolesDom.GetRole(character) == HouseRole.Military)
                    {
                        text.Append("Available Every Combat:");
                    }
                    else
                    {
                        text.Append("Available If Commander:");
                    }

                    for (var i = 0; i < tactics.Count; i++)
                    {
                        // Puts each tactic on its own line, indented 4em by the rich-text tags.
                        text.Append(System.Environment.NewLine + " -<indent=4em>", tactics[i], "</indent>");
                    }
                }

                Label.SetText(text);
            }
        }

        private class WarItem : ListItemSubController<ListRow>
        {
            private static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio * CellHeight, CellHeight);
            private const float Spacing = 4;
            private CharacterCardSubController Card;
            private LabelSubController Label;


            public override void Initialize()
            {
                var cardDataRect = new UIRect(0, 0, CardSize);
                Card = AddCharacterCard(cardDataRect);
                var labelDataRect = new UIRect(
                    cardDataRect.Width + Spacing, 0,
                    Size.Width - cardDataRect.Width - Spacing, CellHeight);
                AddImage(labelDataRect).SetColor(ColorLibrary.TextBox);
                Label = AddLabel(labelDataRect, TextType.RevisedDefault, TextAdjustment.TopLeft);
                Label.SetMargin(4);
            }

            public override void Update(object context, ListRow cellData)
            {
                var war = cellData.War;
                // The context is the house passed to SetData, so this variable holds the house's
                // faction despite its name.
                var house = context.GetFaction();
                // The card shows the current leader of the side opposing this faction in the war.
                var currentLeader = war.GetOpposingFaction(house).GetCurrentLeader();
                Card.SetCharacter(currentLeader);
                var text = LazyText.Get();
                // Only the direct attacker or defender gets the detailed summary; any other
                // participating faction falls through to the one-line description.
                if (war.AttackingFaction == house || war.DefendingFaction == house)
                {
                    // For an attacker, won is AttackerGainedList and lost is DefenderGainedList;
                    // for a defender the two are swapped.
                    var won = war.AttackingFaction == house ? war.AttackerGainedList : war.DefenderGainedList;
                    var lost = war.DefendingFaction == house ? war.AttackerGainedList : war.DefenderGainedList;
                    if (war.AttackingFaction == house)
                    {
                        text.Append("Attacking ", war.DefendingFaction);
                    }
                    else
                    {
                        text.Append("Defending from ", war.AttackingFaction);
                    }

                    if (war.ChampionedClaim != null)
                    {
                        text.Append($"{System.Environment.NewLine}Championed: ");
                        war.ChampionedClaim.AppendToSentenceEnding(text, TextContext.Default);
                    }

                    // Gains are shown only while this faction still holds them, and losses only
                    // while another faction holds them, so an entry that changed hands again drops
                    // out of the list.
                    using (var wonList = won.Where(s => s.Faction == house).ToPooledList())
                    {
                        using (var lostList = lost.Where(s => s.Faction != house).ToPooledList())
                        {
                            if (wonList.Count > 0)
                            {
                                text.Append($"{System.Environment.NewLine}Gained: ").AppendCoordinateStructure(wonList);
                            }

                            if (lostList.Count > 0)
                            {
                                text.Append($"{System.Environment.NewLine}Lost: ").AppendCoordinateStructure(lostList);
                            }
                        }
                    }
                }
                else
                {
                    // Faction taking part in the war without being its attacker or defender, so
                    // the text names both sides instead of one opponent.
                    text.Append("Involved in the war between ", war.AttackingFaction, " and ",
                        war.DefendingFaction);
                    if (war.ChampionedClaim != null)
                    {
                        text.Append($", championing ");
                        war.ChampionedClaim.AppendToSentenceEnding(text, TextContext.Default);
                    }
                }

                Label.SetText(text);
            }
        }


        private class MilitaryList : ListSubController<ListRow>
        {
            public MilitaryList(Game game, UISize cellSize) : base(game, cellSize)
            {
            }

            /// <summary>
            /// Chooses the cell class from the row's type string; any unrecognised type falls back
            /// to WarItem, whose Update reads the row's War.
            /// </summary>
            public override System.Type GetCellType(int index)
            {
                var data = GetCellData(index);
                var rowType = data.RowType;
                if (rowType == HeaderRowType)
                    return typeof(HeaderRowListViewItem);
                if (rowType == TextItemRowType)
                    return typeof(TextRowListViewItem);
                if (rowType == AvailableTacticsItemRowType)
                    return typeof(AvailableTacticsListViewItem);
                return typeof(WarItem);
            }
        }
    }
}

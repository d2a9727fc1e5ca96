/*
 * Shows a scrollable list of recorded updates about a character, house, star system, faction or
 * league, filtered by an importance threshold that Show More and Show Less move one step at a
 * time. Update resets the scroll, picks a starting threshold aiming for three to ten rows, and
 * calls RefreshList. RefreshList asks the shared UpdateHistoryView to rebuild its list for the
 * entity and threshold, copies it in reverse, and tries to keep the same point in time at the top.
 * It also records the importance range in view. Each HistoryItem row reads that range back from
 * the panel to tint its summary box.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [SuggestedPanels.CanBeShownFor(typeof(Character))]
    [SuggestedPanels.CanBeShownFor(typeof(House))]
    [SuggestedPanels.CanBeShownFor(typeof(StarSystem))]
    [SuggestedPanels.CanBeShownFor(typeof(Faction))]
    [SuggestedPanels.CanBeShownFor(typeof(League))]
    class RevisedHistoryPanel : EntitySubPanelSubController
    {
        private const float CellSpacing = 10;
        /// <summary>
        /// CalculateInitialImportanceThreshold tries to land between these two row counts.
        /// </summary>
        private const int MinIdeallyVisibleRows = 3;
        private const int MaxIdeallyVisibleRows = 10;

        private static readonly UISize ButtonSize = new UISize(128, 32);
        private static readonly UISize ButtonSpacing = new UISize(4, 8);

        private static readonly LazyText TitleText = LazyText.Get("History");

        /// <summary>
        /// Bounds of the importance scale, read from the game's importance calculator on each
        /// access.
        /// </summary>
        private int MinUpdateImportance => Game.Events.ImportanceCalculator.MinImportance;
        private int MaxUpdateImportance => Game.Events.ImportanceCalculator.MaxImportance;

        Entity Entity;

        UpdateHistoryView HistoryView;
        VisibilityDom VisibilityDom;

        ListSubController<VisibleUpdate, HistoryItem> UpdateListControl;
        ButtonSubController ShowMoreButton;
        ButtonSubController ShowLessButton;

        /// <summary>
        /// Moved by one per button click and passed to UpdateByContext on every refresh.
        /// </summary>
        int CurrentImportanceThreshold;
        /// <summary>
        /// Smallest and largest importance in the current view, seeded with the threshold itself;
        /// HistoryItem uses them to scale each row's tint.
        /// </summary>
        int CurrentSetMinUpdateImportance;
        int CurrentSetMaxUpdateImportance;
        /// <summary>
        /// Rows handed to the list control, in reverse order of HistoryView.UpdateList.
        /// </summary>
        List<VisibleUpdate> CurrentView = new List<VisibleUpdate>();

        public override void Initialize()
        {
            HistoryView = UpdateHistoryView.Get(Game);
            VisibilityDom = Game.Domains.Get<VisibilityDom>();

            // The list area leaves room at the bottom for one button row and two button gaps, and
            // is 26 wider than DrawArea while cells are 6 wider.
            var area = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1 - ButtonSize.Height - 2*ButtonSpacing.Height);
            var cellSize = new UISize(DrawArea.Width + 6, HistoryItem.CellHeight);
            var sepRect = new UIRect(0, area.Top, area.Width - 20, 1);
            AddImage(sepRect).SetColor(ColorLibrary.Seperator);

            AddList(UpdateListControl = new ListSubController<VisibleUpdate, HistoryItem>(Game, cellSize), area, CellSpacing);
            // Both buttons sit one ButtonSpacing height from the separator's Top, side by side
            // with a 4-unit gap.
            var buttonRect = new UIRect(0, sepRect.Top + ButtonSpacing.Height, ButtonSize.Width, ButtonSize.Height);
            ShowMoreButton = AddButton(buttonRect);
            ShowMoreButton.Set("SHOW MORE");
            ShowMoreButton.Clicked += ShowMoreButton_Clicked;

            var buttonRect2 = new UIRect(buttonRect.Right + ButtonSpacing.Width, sepRect.Top + ButtonSpacing.Height, ButtonSize.Width, ButtonSize.Height);
            ShowLessButton = AddButton(buttonRect2);
            ShowLessButton.Set("SHOW LESS");
            ShowLessButton.Clicked += ShowLessButton_Clicked;
        }

        protected override void Update(object entity)
        {
            // Resetting to row 0 first makes RefreshList see currRow 0, so a newly shown entity
            // starts at the top rather than at a position carried over.
            UpdateListControl.ScrollToRow(0);

            SetTitle(TitleText, Game.GetText("Panel.History.Title.Tooltip", entity));

            Entity = entity as Entity;
            CurrentImportanceThreshold = CalculateInitialImportanceThreshold();
            RefreshList();
        }

        void ShowMoreButton_Clicked(object sender, PointerData e)
        {
            CurrentImportanceThreshold--;
            RefreshList();
        }

        void ShowLessButton_Clicked(object sender, PointerData e)
        {
            CurrentImportanceThreshold++;
            RefreshList();
        }

        void RefreshList()
        {
            CurrentView.Clear();
            float scrollTo = 0;
            // The top row index can be fractional when the list is partly scrolled; that fraction
            // is added to the new position below.
            var currRow = UpdateListControl.GetIndexOfTopRow();
            // Rows are filled in reverse, so view row r is UpdateList[Count - r - 1]; this reads
            // the time of the update at the top before the list is rebuilt.
            var lastTimeSeen = HistoryView.UpdateList.Count > 0
                ? HistoryView.UpdateList[HistoryView.UpdateList.Count - (int)currRow - 1].TimeOccurred : null;
            int canShowMinImportance;
            int canShowMaxImportance;
            // Rebuilds HistoryView.UpdateList for this entity and threshold and reports the
            // importance range the buttons may move within.
            HistoryView.UpdateByContext(Entity, CurrentImportanceThreshold, out canShowMinImportance, out canShowMaxImportance);
            var found = false;

            var updates = HistoryView.UpdateList;
            for (int i = updates.Count - 1; i >= 0; i--)
            {
                CurrentView.Add(updates[i]);
                // The first reversed entry whose time is not later than the remembered time
                // becomes the scroll target, e.g. with 20 updates a match at i = 14 is row 5, and
                // a previous top row of 3.4 gives 5.4.
                if (lastTimeSeen != null && !found &&
                    lastTimeSeen.IsLaterThanOrTheSame(updates[i].TimeOccurred))
                {
                    found = true;
                    scrollTo = (HistoryView.UpdateList.Count - i - 1) + (currRow - (int)currRow);
                }
            }

            // Seeding with the threshold keeps the range defined even when the view is empty.
            CurrentSetMinUpdateImportance = CurrentImportanceThreshold;
            CurrentSetMaxUpdateImportance = CurrentImportanceThreshold;
            for (int i = 0; i < CurrentView.Count; i++)
            {
                CurrentSetMinUpdateImportance = Math.Min(CurrentSetMinUpdateImportance, CurrentView[i].Importance);
                CurrentSetMaxUpdateImportance = Math.Max(CurrentSetMaxUpdateImportance, CurrentView[i].Importance);
            }

            UpdateListControl.SetData(CurrentView, this);
            // At the top the list stays at the top; otherwise it jumps to the matched row, or to
            // row 0 when nothing matched, since scrollTo starts at 0.
            if (currRow == 0)
            {
                UpdateListControl.ScrollToRow(0);
            }
            else
            {
                UpdateListControl.ScrollToRow(scrollTo);
            }

            // Each button is enabled only when the reported range is non-empty and the threshold
            // can still move that way without passing the range's end.
            ShowMoreButton.ShowEnabled(canShowMinImportance <= canShowMaxImportance && CurrentImportanceThreshold > canShowMinImportance);
            ShowLessButton.ShowEnabled(canShowMinImportance <= canShowMaxImportance && CurrentImportanceThreshold < canShowMaxImportance);
        }

        /// <summary>
        /// Lowers the threshold from the maximum until the view exceeds MaxIdeallyVisibleRows or
        /// the threshold drops below the minimum. It then steps back to the last value that fit,
        /// and drops one step again if that gives under MinIdeallyVisibleRows. For example, with
        /// importance 0..5 and counts 2, 6, 14 at thresholds 5, 4, 3, it stops at 3, steps back to
        /// 4 and keeps 4. If the maximum itself exceeds ten rows, the result is the maximum. If ten
        /// is never exceeded, the loop ends at the minimum minus one and the result is the minimum.
        /// </summary>
        private int CalculateInitialImportanceThreshold()
        {
            int thresh = MaxUpdateImportance + 1;

            do
            {
                thresh--;
                HistoryView.UpdateByContext(Entity, thresh);
            } while (thresh >= MinUpdateImportance && HistoryView.UpdateList.Count <= MaxIdeallyVisibleRows);

            if (thresh < MaxUpdateImportance)
            {
                thresh++;
                if (thresh > MinUpdateImportance)
                {
                    HistoryView.UpdateByContext(Entity, thresh);
                    if (HistoryView.UpdateList.Count < MinIdeallyVisibleRows && thresh > MinUpdateImportance)
                    {
                        thresh--;
                    }
                }
            }

            return thresh;
        }

        /// <summary>
        /// One row: a tinted summary box on top, below it up to four character cards from the left,
        /// a right-aligned age label, and a context icon at the right edge level with that label.
        /// </summary>
        class HistoryItem : ListItemSubController<VisibleUpdate>
        {
            private static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio*40, 40);
            private static readonly UISize SummaryTextMargin = new UISize(6, 4);
            private static readonly float SummaryTextHeight = 36 + SummaryTextMargin.Height * 2;
            private static readonly float AgeTextHeight = 16;
            /// <summary>
            /// Square icon filling the card height left after the age line: 40 - 16 = 24.
            /// </summary>
            private static readonly UISize ContextImageSize = new UISize(CardSize.Height - AgeTextHeight, CardSize.Height - AgeTextHeight);
            private static readonly UISize Spacing = new UISize(4, 2);

            /// <summary>
            /// Summary box 44 (36 plus two 4-unit margins), card height 40 and spacing 2 give a row
            /// height of 86.
            /// </summary>
            public static readonly float CellHeight = SummaryTextHeight + CardSize.Height + Spacing.Height;

            private const int MaxCards = 4;

            List<CharacterCardSubController> CardList = new List<CharacterCardSubController>();

            VisibleUpdate LastUpdate;
            ImageSubController ContextImage;
            LabelSubController SummaryText;
            ImageSubController SummaryBackground;
            LabelSubController AgeText;

            public override void Initialize()
            {
                var summaryRect = new UIRect(0, 0, Size.Width, SummaryTextHeight);
                SummaryBackground = AddImage(summaryRect);

                SummaryText = AddLabel(summaryRect, TextType.RevisedDefault, TextAdjustment.TopLeft);
                SummaryText.SetMargin(SummaryTextMargin.Width, SummaryTextMargin.Height, SummaryTextMargin.Width, SummaryTextMargin.Height);

                var ageRect = new UIRect(0, summaryRect.Top + Spacing.Height, Size.Width, AgeTextHeight);
                AgeText = AddLabel(ageRect, TextType.RevisedSmall, TextAdjustment.Right);

                var contextRect = new UIRect(Size.Width - ContextImageSize.Width, ageRect.Top, ContextImageSize.Width, ContextImageSize.Height);
                ContextImage = AddImage(contextRect);
                ContextImage.SetImage(new SimpleImageRef("contexttree", ColorLibrary.UIHighlightedDarker));
                ContextImage.PointerEntered += ContextImage_PointerEntered;

                float nextX = 0;
                for (int i = 0; i < MaxCards; i++)
                {
                    var cardRect = new UIRect(nextX, summaryRect.Top + Spacing.Height, CardSize);
                    CardList.Add(AddCharacterCard(cardRect));

                    nextX = cardRect.Right + Spacing.Width;
                }

                Clicked += HistoryItem_Clicked;
            }

            public override void Update(object context, VisibleUpdate update)
            {
                // The context is the panel passed to SetData, which supplies the importance range
                // for the tint.
                var panel = context as RevisedHistoryPanel;

                LastUpdate = update;

                ContextImage.SetActive(update.HasContext);
                // CardList holds MaxCards entries, so an update is expected to list at most four
                // related characters; cards are drawn as of the update's time.
                for (int i = 0; i < update.RelatedCharacterList.Count; i++)
                {
                    CardList[i].SetActive(true);
                    CardList[i].SetCharacter(update.RelatedCharacterList[i], null, update.TimeOccurred);
                }

                for (int i = update.RelatedCharacterList.Count; i < CardList.Count; i++)
                {
                    CardList[i].SetActive(false);
                }

                RGBColor col;
                // With one importance in view the full box color is used, which also avoids
                // dividing by zero; otherwise range 2..6 and importance 4 gives 0.5 between the
                // 0.5 variant and the full color.
                if (panel.CurrentSetMinUpdateImportance == panel.CurrentSetMaxUpdateImportance)
                {
                    col = ColorLibrary.TextBox;
                }
                else
                {
                    col = RGBColor.Lerp(new RGBColor(ColorLibrary.TextBox, 0.5f), ColorLibrary.TextBox,
                        (float)(update.Importance - panel.CurrentSetMinUpdateImportance) /
                        (panel.CurrentSetMaxUpdateImportance - panel.CurrentSetMinUpdateImportance));
                }

                SummaryText.SetText(update.Summary);
                SummaryBackground.SetColor(col);

                LazyText age;
                // The text treats each tick as six months: a difference of 0 is Just now, 1 gives
                // 6 months, 2 or 3 give 1 year, and 4 or more give half the ticks in whole years,
                // e.g. 5 ticks gives 2 years by integer division.
                if (update.TimeOccurred.Tick == Game.Galaxy.CurrentTime.Tick)
                    age = LazyText.Get("Just now");
                else if (Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick < 2)
                    age = LazyText.Get((Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick)*6 + " months ago");
                else if (Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick < 4)
                    age = LazyText.Get("1 year ago");
                else
                    age = LazyText.Get((Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick)/2 + " years ago");

                AgeText.SetText(age);
            }

            /// <summary>
            /// LastUpdate is stored in Update so both handlers act on whatever update the row
            /// currently shows.
            /// </summary>
            private void HistoryItem_Clicked(object sender, PointerData e)
            {
                Game.UIManager.RequestShowUpdate(LastUpdate);
            }

            private void ContextImage_PointerEntered(object sender, PointerData e)
            {
                Game.UIManager.RequestShowUpdateContext(LastUpdate, new UIPoint(0, 0), ContextImage);
            }
        }
    }
}

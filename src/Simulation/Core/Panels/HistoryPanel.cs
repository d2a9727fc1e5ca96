/*
 * Shows the log of updates about a house, star system, faction, league or character as a
 * newest-first list, filtered by a minimum importance chosen with a slider. Everything is sized
 * statically from the two-slot draw area. Update scrolls to the top and sets the slider through
 * GetAutoImportance so the list roughly fills the visible rows. RefreshList then requeries the
 * UpdateHistoryView, reverses its result, keeps the previous top row's time in view and records
 * the importance range the rows are shaded by. Moving the slider reruns RefreshList, and each
 * HistoryItem reads that range from the panel passed as its context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
	[SuggestedPanels.CanBeShownFor(typeof(House))]
	[SuggestedPanels.CanBeShownFor(typeof(StarSystem))]
	[SuggestedPanels.CanBeShownFor(typeof(Faction))]
	[SuggestedPanels.CanBeShownFor(typeof(League))]
	[SuggestedPanels.CanBeShownFor(typeof(Character))]
	class HistoryPanel : EntitySubPanelSubController
	{
		const int _NumSlots = 2;
		public override int NumSlots => _NumSlots;
		const int MinIdeallyVisibleRows = 3;

		UpdateHistoryView HistoryView;
		ListSubController<VisibleUpdate, HistoryItem> UpdateListControl;
		VisibilityDom VisibilityDom;
		Entity Entity;
		LabelSubController ImportanceLabel;
		SliderSubController ImportanceSlider;
		int CurrentMinUpdateImportance;
		int CurrentMaxUpdateImportance;

		static readonly UISize ImportanceLabelSize = new UISize(160, 24);
		static readonly UISize ImportanceSliderSize = new UISize(DrawAreaByNumSlots[_NumSlots].Width - ImportanceLabelSize.Width, 16);
		static readonly UISize ListSize = UISize.VerticalRemainder(DrawAreaByNumSlots[_NumSlots], ImportanceLabelSize);

		static readonly UIRect ListRect = new UIRect(0, 0, ListSize);
		static readonly UIRect ImportanceLabelRect = new UIRect(ListRect.Left + 2, ListRect.Top, ImportanceLabelSize);
		static readonly UIRect ImportanceSliderRect = new UIRect(ImportanceLabelRect.Right, ListRect.Top + 4, ImportanceSliderSize);
		/// <summary>
		/// The number of whole rows that fit in the list: a 300-high list with 36-high cells would
		/// give floor(8.33) = 8.
		/// </summary>
		static readonly int MaxCompletelyVisibleRows = (int)Math.Floor(ListSize.Height / HistoryItem.CellSize.Height);

		int MinUpdateImportance
		{
			get
			{
				return Game.Events.ImportanceCalculator.MinImportance;
			}
		}
		int MaxUpdateImportance
		{
			get
			{
				return Game.Events.ImportanceCalculator.MaxImportance;
			}
		}

		public override void Initialize()
		{
			this.HistoryView = UpdateHistoryView.Get(Game);
			this.VisibilityDom = Game.Domains.Get<VisibilityDom>();
			SetTitle(LazyText.Get("History"));

			ImportanceLabel = AddLabel(ImportanceLabelRect, TextType.Large, TextAdjustment.Left);
			ImportanceLabel.SetText(LazyText.Get("Filter By Importance"));
			ImportanceSlider = AddSlider(ImportanceSliderRect);
			ImportanceSlider.WholeNumbers = true;
			ImportanceSlider.MinValue = MinUpdateImportance;
			ImportanceSlider.MaxValue = MaxUpdateImportance;
			ImportanceSlider.ValueChanged += ImportanceSlider_ValueChanged;

			AddList(UpdateListControl = new ListSubController<VisibleUpdate, HistoryItem>(Game, HistoryItem.CellSize), ListRect, -2);
		}

		List<VisibleUpdate> CurrentView = new List<VisibleUpdate>();
		protected override void Update(object entity)
		{
			UpdateListControl.ScrollToRow(0);
			Entity = entity as Entity;


			SetSubTitle(LazyText.Get(Entity));
			ImportanceLabel.SetActive(true);
			ImportanceSlider.SetActive(true);
			UpdateListControl.Rect = ListRect;
			SetHelpText(LazyText.Get("This is the log of all events that have happened related to ", Entity, " that you are aware of"));
			ImportanceSlider.Value = GetAutoImportance();
			RefreshList();
		}
		void RefreshList()
		{
			CurrentView.Clear();
			var scrollAmountToLastTime = 0f;
			var curRow = UpdateListControl.GetIndexOfTopRow();
			// This is read before the view is requeried. Rows are shown reversed, so display row r
			// maps to source index Count - 1 - r, which yields the time of the entry now at the
			// top. It is null when the previous list was empty.
			var lastTime = HistoryView.UpdateList.Count > 0 ? HistoryView.UpdateList[HistoryView.UpdateList.Count - (int)curRow - 1].TimeOccurred : null;
			HistoryView.UpdateByContext(Entity, (int)ImportanceSlider.Value);
			bool foundLastTime = false;
				
			// Add in reverse order
			var list = HistoryView.UpdateList;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				CurrentView.Add(list[i]);

				// Walking newest to oldest, the first entry no later than the old top time becomes
				// the scroll target. The target is its display row Count - i - 1 plus the old
				// fractional scroll, so Count 10, i 6 and an old top row of 2.4 give 3.4. If
				// nothing matches, the list scrolls to the top.
				if (lastTime != null && !foundLastTime && lastTime.IsLaterThanOrTheSame(list[i].TimeOccurred))
				{
					foundLastTime = true;
					scrollAmountToLastTime = HistoryView.UpdateList.Count - i - 1 + (curRow - (int)curRow);
				}
			}

			

			// The range is seeded with the slider value, so it always includes the threshold. With
			// threshold 3 and rows of importance 3, 5 and 7 it becomes 3 to 7.
			CurrentMinUpdateImportance = (int)ImportanceSlider.Value;
			CurrentMaxUpdateImportance = (int)ImportanceSlider.Value;
			for (int i = 0; i < CurrentView.Count; i++)
			{
				CurrentMinUpdateImportance = Math.Min(CurrentMinUpdateImportance, CurrentView[i].Importance);
				CurrentMaxUpdateImportance = Math.Max(CurrentMaxUpdateImportance, CurrentView[i].Importance);
			}


			UpdateListControl.SetData(CurrentView, this);
			UpdateListControl.ScrollToRow(scrollAmountToLastTime);
		}

		/// <summary>
		/// Lowers the threshold from the maximum, requerying each time, until the list has more
		/// rows than fully fit or the threshold falls below the minimum. It then steps back to the
		/// last threshold that did not overflow, and steps down again if that leaves fewer than
		/// MinIdeallyVisibleRows rows. For example, with max 5, min 1, 8 visible rows and counts 2,
		/// 6 and 12 at thresholds 5, 4 and 3, the loop stops at 3 and 4 is returned. Had threshold
		/// 4 shown only 1 row, 3 would be returned, accepting a scrolling list.
		/// </summary>
		int GetAutoImportance()
		{
			int result = MaxUpdateImportance + 1;
			do
			{
				result--;
				HistoryView.UpdateByContext(Entity, result);
			}
			while (result >= MinUpdateImportance && HistoryView.UpdateList.Count <= MaxCompletelyVisibleRows);

			// Dont use the last value (unless its the only one that shows enough)
			if (result < MaxUpdateImportance)
			{
				// This is skipped when the first query at the maximum already overflowed, so the
				// maximum is kept. If the loop ran past the minimum without overflowing, result is
				// min - 1, and this restores the minimum without the check below.
				result += 1;
				if (result > MinUpdateImportance)
				{
					HistoryView.UpdateByContext(Entity, result);
					if (HistoryView.UpdateList.Count < MinIdeallyVisibleRows && result > MinUpdateImportance) result -= 1;
				}
			}

			return result;
		}

		void ImportanceSlider_ValueChanged(object sender, SliderValueChangedEventArgs e)
		{
			RefreshList();
		}


		class HistoryItem : ListItemSubController<VisibleUpdate>
		{
			/// <summary>
			/// The row is the two-slot width less 18 and 36 high, holding the 32-high icon, cards
			/// and labels 2 in from the top.
			/// </summary>
			internal static readonly UISize CellSize = new UISize(DrawAreaByNumSlots[_NumSlots].Width - 18, 36f);
			VisibleUpdate LastUpdate;
			ImageSubController ContextImage;
			List<CharacterCardSubController> CharacterCardList;
			LabelSubController SummaryLabel;
			LabelSubController AgeLabel;

			static readonly UIRect ContextImageRect = new UIRect(2, 2, 32, 32);
			static readonly UISize CardSize = new UISize((float)Math.Round(32 * CharacterCardSubController.DefaultSize.Ratio), 32);
			/// <summary>
			/// The age sits at the right edge, 54 wide with a 2 margin; the summary gets the width
			/// between the last card and it.
			/// </summary>
			static readonly UIRect AgeRect = new UIRect(CellSize.Width - 2 - 54, 2, 54, 32);

			public override void Initialize()
			{
				// Context
				ContextImage = AddImage(ContextImageRect);
				ContextImage.SetImage(new SimpleImageRef("contexttree", RGBColors.Aqua));
				ContextImage.PointerEntered += ContextImage_PointerEntered;

				var x = ContextImageRect.Right + 1;

				// All the characters it affects
				CharacterCardList = new List<CharacterCardSubController>();
				for (int i = 0; i < 4; i++)
				{
					var rect = new UIRect(x, 2, CardSize);
					CharacterCardList.Add(AddCharacterCard(rect));
					x = rect.Right + 1;
				}

				// Summmary
				var summaryWidth = CellSize.Width - AgeRect.Width - x - 1;
				var summaryRect = new UIRect(x, 2, summaryWidth, 32);
				SummaryLabel = AddLabel(summaryRect, TextType.Medium, TextAdjustment.TopLeft);
				
				// Age
				AgeLabel = AddLabel(AgeRect, TextType.Medium, TextAdjustment.TopCenter);

				Clicked += HistoryItem_Clicked;
			}
			public override void Update(object context, VisibleUpdate update)
			{
				var panel = context as HistoryPanel;
				// Kept so the click and hover handlers act on the update this row currently shows.
				LastUpdate = update;
				ContextImage.SetActive(update.HasContext);

				// Add All the characters
				for (int i = 0; i < update.RelatedCharacterList.Count; i++)
				{
					CharacterCardList[i].SetActive(true);
					CharacterCardList[i].SetCharacter(update.RelatedCharacterList[i], null, update.TimeOccurred);
				}
				// Unused card slots are hidden, so no card from an earlier update stays visible.
				for (int i = update.RelatedCharacterList.Count; i < CharacterCardList.Count; i++)
				{
					CharacterCardList[i].SetActive(false);
				}

				// Color
				RGBColor color;
				// When the threshold and every row share one importance, the lerp would divide by
				// zero, so all text is white. Otherwise the least important rows are gray and the
				// most important are white; importance 5 in a range of 3 to 7 gives 0.5.
				if (panel.CurrentMinUpdateImportance == panel.CurrentMaxUpdateImportance)
				{
					color = RGBColors.White;
				}
				else {
					color = RGBColor.Lerp(RGBColors.Gray, RGBColors.White, (float)(update.Importance - panel.CurrentMinUpdateImportance) / (panel.CurrentMaxUpdateImportance - panel.CurrentMinUpdateImportance));
				}

				// Summary
				LazyText summary = LazyText.Get().AppendInColor(color, update.Summary);
				SummaryLabel.SetText(summary);

				// Age
				LazyText age;
				// Ages count ticks, with one tick written as six months. A difference of 0 gives
				// Just now, 1 gives 6 months, and 2 or 3 give 1 year. From 4 on, the ticks are
				// halved by integer division, so 7 ticks read 3 years.
				if (Game.Galaxy.CurrentTime.Tick == update.TimeOccurred.Tick) age = LazyText.Get("Just now");
				else if (Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick < 2) age = LazyText.Get(((Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick) * 6).ToString() + " months ago");
				else if (Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick < 4) age = LazyText.Get("1 year ago");
				else age = LazyText.Get(((Game.Galaxy.CurrentTime.Tick - update.TimeOccurred.Tick) / 2).ToString() + " years ago");
				AgeLabel.SetText(age);

			}

			void HistoryItem_Clicked(object sender, PointerData e)
			{
				Game.UIManager.RequestShowUpdate(LastUpdate);
			}
			void ContextImage_PointerEntered(object sender, PointerData e)
			{
				Game.UIManager.RequestShowUpdateContext(LastUpdate, new UIPoint(0, 0), ContextImage);
			}
		}
	}
}

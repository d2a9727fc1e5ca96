/*
 * Shows, for a character, each ruling house in its inheritance data and where the character stands
 * in that house's natural line of succession. Update rebuilds a pooled cell list from the
 * character's ruling houses, sorts it and hands it to the list control that Initialize created.
 * Each SuccessorItem then draws one cell as a domain card with a label beside it.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance
{
	[CanBeShownFor(typeof(Character))]
	[Before(typeof(RevisedHistoryPanel))]
	internal class CharacterInheritancePanel : EntitySubPanelSubController
	{
		private static LazyText TitleText = LazyText.Get("Inheritance");
		private const float CellSpacing = 4;

		/// <summary>
		/// Pooled record of one row: the house and the character's zero-based index in that house's
		/// natural line of succession.
		/// </summary>
		[AutoResetOnRelease]
		private class CellData : DisposablePooledObject
		{
			public static CellData Get(House house, int successionPosition)
			{
				var result = Get<CellData>(() => new CellData(), 128);
				result.House = house;
				result.SuccessionPosition = successionPosition;
				return result;
			}

			public House House { get; private set; }
			public int SuccessionPosition { get; private set; }

			private CellData()
			{
			}
		}

		private List<CellData> CellDataList = new List<CellData>();
		private ListSubController<CellData, SuccessorItem> SuccessorListControl;

		public override void Initialize()
		{
			SetTitle(TitleText);
			UIRect successorListArea = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1);

			var listSize = new UISize(DrawArea.Width + 6, SuccessorItem.CellHeight);
			AddImage(new UIRect(0, successorListArea.Top, successorListArea.Width - 20, 1)).SetColor(ColorLibrary.Seperator);
			AddList(SuccessorListControl = new ListSubController<CellData, SuccessorItem>(Game, listSize), successorListArea, CellSpacing);
		}

		protected override void Update(object entity)
		{
			SetTitle(TitleText, Game.GetText("Panel.CharacterInheritance.Title.Tooltip", entity));

			Character character = entity as Character;
			// Returns the previous update's pooled cells before new ones are taken, so repeated
			// updates do not pile up rows.
			CellDataList.DisposeContentsAndClear();
			IList<House> rulingHouseList = character.Get<CharacterInheritance>().RulingHouseList;
			for (int i = 0; i < rulingHouseList.Count; i++)
			{
				// The position is the character's index in the house's natural succession list, so
				// a character first in line gets 0.
				CellDataList.Add(CellData.Get(rulingHouseList[i], rulingHouseList[i].Get<RulingHouseInheritance>().NaturalLineOfSuccession.IndexOf(character)));
			}

			// Sorts by ascending succession position. On equal positions, the house whose
			// HouseType has the larger underlying value comes first, because the comparer
			// subtracts c1's type from c2's. Example: positions 2, 0 and 0 give the two 0 rows
			// first, ordered by HouseType, then the 2 row.
			CellDataList.Sort((c1, c2) =>
			{
				if (c1.SuccessionPosition < c2.SuccessionPosition)
				{
					return -1;
				}

				if (c1.SuccessionPosition > c2.SuccessionPosition)
				{
					return 1;
				}

				return c2.House.GetHouseType() - c1.House.GetHouseType();
			});

			SuccessorListControl.SetData(CellDataList);
		}

		private class SuccessorItem : ListItemSubController<CellData>
		{
			public const float CellHeight = 48f;
			private EntityCardSubController Card;
			private LabelSubController Label;

			public override void Initialize()
			{
				SetBorder(RGBColors.Transparent);

				var cardSize = EntityCardSubController.DefaultSize;
				// The card fills the row height minus a 2-unit margin on each side, so it is 44
				// units tall, and it keeps the default card's aspect ratio for its width.
				var uiRect = new UIRect(2, 2, (CellHeight - 4) * cardSize.Ratio, CellHeight - 4);
				Card = AddEntityCard(uiRect);

				// The label starts one spacing to the right of the card, and its width is the item
				// width less the card's right edge and two spacings.
				var labelRect = new UIRect(uiRect.Right + CellSpacing, 2, Size.Width - CellSpacing - uiRect.Right - CellSpacing, CellHeight - 4);
				AddImage(labelRect).SetColor(ColorLibrary.TextBox);
				Label = AddLabel(labelRect, TextType.RevisedDefault, TextAdjustment.Left);
			}

			public override void Update(object context, CellData cellData)
			{
				var house = cellData.House;
				var subject = house.GetDomain();
				Card.Set(subject);

				// Position 0 reads "Heir". Any other position is shown one-based, so index 2
				// becomes "3rd in line of succession".
				if (cellData.SuccessionPosition == 0)
				{
					Label.SetText(LazyText.Get(subject, Environment.NewLine + "Heir").UpperFirst());
				}
				else
				{
					Label.SetText(LazyText.Get(subject, Environment.NewLine + "<v>" + (cellData.SuccessionPosition + 1).Nth() + "</v> in line of succession").UpperFirst());
				}
			}
		}
	}
}

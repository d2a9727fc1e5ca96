/*
 * Lists the characters a house hosts who belong to some other house, one ribbon row per character.
 * Initialize builds the separator and the list once; Update refills the list each time a house is
 * shown, passing that house as the row context.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
	[SuggestedPanels.CanBeShownFor(typeof(House))]
	[Before(typeof(RevisedHistoryPanel))]
	class GuestsPanel : EntitySubPanelSubController
	{
		const float CellSpacing = 8f;
		ListSubController<Character> GuestListControl;
		static readonly LazyText TitleText = LazyText.Get("Hosted Guests");
		public override void Initialize()
		{
			SetTitle(TitleText);

			// The list area is 26 wider than the draw area and 1 shorter, while the cells below
			// are only 6 wider.
			var ListRect = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1);

			var cellSize = new UISize(DrawArea.Width + 6, GuestItem.CellHeight);

			// Line to seperate
			var seperator = AddImage(new UIRect(0, ListRect.Top, ListRect.Width - 20, 1));
			seperator.SetColor(ColorLibrary.Seperator);

			AddList(GuestListControl = new ListSubController<Character, GuestItem>(Game, cellSize), ListRect, CellSpacing);
		}

		protected override void Update(object entity)
		{
			SetTitle(TitleText, Game.GetText("Panel.Guests.Title.Tooltip", entity), "ambassador");
			var house = entity as House;
			// The entity must be a House. Hosted characters whose own House is this house are
			// dropped, so only visitors from other houses are listed.
			GuestListControl.SetData(house.Get<HouseCore>().HostedCharacters.Where(c => c.House != house).ToList(), house);
		}

		class GuestItem : ListItemSubController<Character>
		{
			public const float CellHeight = 70;

			CharacterRibbonSubController Ribbon;
			public override void Initialize()
			{
				// The ribbon fills the whole 70-high cell and shows only its name and states bars.
				Ribbon = AddCharacterRibbon(new UIRect(0, 0, Size));
				Ribbon.ConfigureRibbon(UI.Interfaces.CharacterRibbonSection.NameBar, UI.Interfaces.CharacterRibbonSection.StatesBar);
			}
			public override void Update(object context, Character character)
			{
				Ribbon.SetCharacter(character);
			}
		}
	}
}

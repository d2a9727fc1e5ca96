/*
 * Shows a star system's ruling house, with its emblem, current head and name, above a list of the
 * system's other resident houses that have at least one visible head. All positions and sizes are
 * fixed statically from the one-slot draw area. Update stores the ruling house, and each HouseItem
 * stores its own house. This lets the emblem click handlers forward a simulated click on that
 * house to the UI manager.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
	[SuggestedPanels.CanBeShownFor(typeof(StarSystem))]
	class HousesPanel : EntitySubPanelSubController
	{
		const float VerticalSpacing = 2f;
		const float RulerRowMargin = 2f;
		const float RulerRowSpacing = 2f;

		VisibilityDom VisibilityDom;
		/// <summary>
		/// Set on each Update; the ruler emblem click handler reads it.
		/// </summary>
		House RulingHouse;
		LabelSubController RulingHouseLabel;
		ImageSubController RulerEmblemBackground;
		ImageSubController RulerEmblemIcon;
		CharacterCardSubController RulerCard;
		LabelSubController RulerLabel;
		LabelSubController NobleHousesLabel;
		ListSubController<House> HouseListControl;

		static readonly UISize RulingHouseLabelSize = new UISize(DrawAreaByNumSlots[1].Width, 20);
		static readonly UISize RulerEmblemSize = new UISize(32, 32);
		static readonly UISize RulerCardSize = new UISize(32 * CharacterCardSubController.DefaultSize.Ratio, 32);
		/// <summary>
		/// The label width is what UISize.HorizontalRemainder leaves of a full-width, 32-high row
		/// after the margin, the spacing, the emblem size and the card size.
		/// </summary>
		static readonly UISize RulerLabelSize = UISize.HorizontalRemainder(new UISize(DrawAreaByNumSlots[1].Width, 32), RulerRowMargin, RulerRowSpacing, RulerEmblemSize, RulerCardSize);
		static readonly UISize NobleHousesLabelSize = new UISize(DrawAreaByNumSlots[1].Width, 20);
		/// <summary>
		/// The house list gets the height UISize.VerticalRemainder leaves of the one-slot draw area
		/// after the ruling house label, the emblem row and the noble houses label, with their
		/// spacing.
		/// </summary>
		static readonly UISize HouseListSize = UISize.VerticalRemainder(new UISize(DrawAreaByNumSlots[1].Width, DrawAreaByNumSlots[1].Height), VerticalSpacing, RulingHouseLabelSize, RulerEmblemSize, NobleHousesLabelSize);

		static readonly UIRect HouseListRect = new UIRect(0, 0, HouseListSize);
		static readonly UIRect NobleHousesLabelRect = new UIRect(2, HouseListRect.Top + RulerRowMargin, NobleHousesLabelSize);
		static readonly UIRect RulerEmblemRect = new UIRect(RulerRowMargin, NobleHousesLabelRect.Top + RulerRowMargin, RulerEmblemSize);
		static readonly UIRect RulerCardRect = new UIRect(RulerEmblemRect.Right + RulerRowMargin, RulerEmblemRect.Bottom, RulerCardSize);
		static readonly UIRect RulerLabelRect = new UIRect(RulerCardRect.Right + RulerRowMargin, RulerEmblemRect.Bottom, RulerLabelSize);
		static readonly UIRect RulingHouseLabelRect = new UIRect(RulerRowMargin, RulerEmblemRect.Top + 2, RulingHouseLabelSize);


        public override void Initialize ()
		{
			this.VisibilityDom = Game.Domains.Get<VisibilityDom>();
			SetTitle(LazyText.Get("Resident Houses"));

			RulingHouseLabel = AddLabel(RulingHouseLabelRect, TextType.MediumLarge, TextAdjustment.BottomLeft);
			RulingHouseLabel.SetText(LazyText.Get("Ruling House"));
			// Background and icon share one rect. The background takes the flag's background
			// color, while the icon, added second, uses the highlight color and is the one that
			// takes clicks.
			RulerEmblemBackground = AddImage(RulerEmblemRect);
			RulerEmblemIcon = AddImage(RulerEmblemRect);
			RulerEmblemIcon.Clicked += RulerEmblemIcon_Clicked;
			RulerCard = AddCharacterCard(RulerCardRect);
			RulerLabel = AddLabel(RulerLabelRect, TextType.Medium, TextAdjustment.TopLeft);

			NobleHousesLabel = AddLabel(NobleHousesLabelRect, TextType.MediumLarge, TextAdjustment.BottomLeft);
			NobleHousesLabel.SetText(LazyText.Get("Notable Noble Houses"));

			AddList(HouseListControl = new ListSubController<House, HouseItem>(Game, HouseItem.CellSize), HouseListRect, -2f);
		}

        protected override void Update (object entity)
		{
			// The entity must be a StarSystem with a ruling house, since every ruler widget below
			// reads it.
			var starSystem = entity as StarSystem;
			RulingHouse = starSystem.RulingHouse;
			// Houses for which IsRuling() is true are left out. A house is listed only if
			// VisibilityDom reports at least one of its heads visible.
			var noblesOfHouses = starSystem.ResidentHouseList.Where(h => !h.IsRuling() && this.VisibilityDom.AreAnyVisible(h.HeadList)).ToList();

			SetSubTitle(LazyText.Get(starSystem));
			SetHelpText(LazyText.Get("This is a list of notable houses whose holdings are in ", starSystem, Environment.NewLine + Environment.NewLine + "Each colony will have hundreds of noble houses, but only ones that have had some influence on the galactic stage (and that you are aware of) are shown here"));
			RulerEmblemBackground.SetColor(starSystem.RulingHouse.Flag.PrimaryColorBackground);
			RulerEmblemIcon.SetImage(new SimpleImageRef(starSystem.RulingHouse.Flag.EmblemID, starSystem.RulingHouse.Flag.PrimaryColorHighlight));
            SetTooltip(RulerEmblemIcon, RulingHouse);

			RulerCard.SetCharacter(starSystem.RulingHouse.GetCurrentHead());
			RulerLabel.SetText(LazyText.Get(starSystem.RulingHouse, Environment.NewLine, starSystem.RulingHouse.GetCurrentHead()));

			HouseListControl.SetData(noblesOfHouses, starSystem);
		}

        /// <summary>
        /// Forwards the click, with its original pointer data, to the ruling house stored by the
        /// latest Update.
        /// </summary>
        void RulerEmblemIcon_Clicked (object sender, PointerData e)
		{
			Game.UIManager.SimulateClick(RulingHouse, e);
		}

		class HouseItem : ListItemSubController<House>
		{
			/// <summary>
			/// The row is 36 high for the 32-high emblem, card and label placed 2 in from the top,
			/// and 18 narrower than the one-slot width.
			/// </summary>
			public static readonly UISize CellSize = new UISize(DrawAreaByNumSlots[1].Width - 18, 36f);
			static readonly UIRect EmblemRect = new UIRect(2, 2, 32, 32);
			static readonly UIRect CharacterCardRect = new UIRect(EmblemRect.Right + 2, 2, 32 * CharacterCardSubController.DefaultSize.Ratio, 32);
			/// <summary>
			/// The label runs from 2 past the card to 2 short of the cell's right edge: x = card
			/// right + 2 and width = cell width - card right - 4.
			/// </summary>
			static readonly UIRect LabelRect = new UIRect(CharacterCardRect.Right + 2, 2, CellSize.Width - CharacterCardRect.Right - 4, 32);

			House House;
			ImageSubController EmblemBackground;
			ImageSubController EmblemIcon;
			CharacterCardSubController CharacterCard;
			LabelSubController Label;

			public override void Initialize()
			{
				SetBorder(RGBColors.Black);
				EmblemBackground = AddImage(EmblemRect);
				EmblemIcon = AddImage(EmblemRect);
				EmblemIcon.Clicked += EmblemIcon_Clicked;
				CharacterCard = AddCharacterCard(CharacterCardRect);
				Label = AddLabel(LabelRect, TextType.Medium, TextAdjustment.TopLeft);
			}

			public override void Update(object context, House house)
			{
				// Kept so the emblem click handler acts on the house this row currently shows.
				this.House = house;
				EmblemBackground.SetColor(house.Flag.PrimaryColorBackground);
				EmblemIcon.SetImage(new SimpleImageRef(house.Flag.EmblemID, house.Flag.PrimaryColorHighlight));
				SetTooltip(EmblemIcon, house);
				CharacterCard.SetCharacter(house.GetCurrentHead());
				// The house name appears with its current head on the next line, matching the
				// ruler label.
				Label.SetText(LazyText.Get(house, Environment.NewLine, house.GetCurrentHead()));
			}

			void EmblemIcon_Clicked(object sender, PointerData e)
			{
				Game.UIManager.SimulateClick(this.House, e);
			}
		}
	}
}

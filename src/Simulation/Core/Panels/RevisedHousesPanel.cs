/*
 * Lists the visible houses of a star system, ruling house first, each as a row with the house
 * card, its current head's card and a label naming both. Update rebuilds HouseList on each call,
 * filtering through VisibilityDom. It skips the ruler among resident houses so it appears at most
 * once, then hands the list to the list control.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [SuggestedPanels.CanBeShownFor(typeof(StarSystem))]
    [Before(typeof(RevisedHistoryPanel))]
    class RevisedHousesPanel : EntitySubPanelSubController
    {
        private const float CellSpacing = 8;

        private static readonly LazyText TitleText = LazyText.Get("Notable Houses");

        ListSubController<House, HouseItem> HouseListControl;

        List<House> HouseList = new List<House>();

        VisibilityDom VisibilityDom;

        public override void Initialize()
        {
            base.Initialize();

            VisibilityDom = Game.Domains.Get<VisibilityDom>();

            SetTitle(TitleText);

            // The list is 26 wider than DrawArea and cells are 6 wider, the same widening the
            // history panel uses.
            var area = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1);
            var cellSize = new UISize(DrawArea.Width + 6, HouseItem.CellHeight);
            var sepRect = new UIRect(0, area.Top, area.Width - 20, 1);
            AddImage(sepRect).SetColor(ColorLibrary.Seperator);
            AddList(HouseListControl = new ListSubController<House, HouseItem>(Game, cellSize), area, CellSpacing);
        }

        protected override void Update(object entity)
        {
            SetTitle(TitleText, Game.GetText("Panel.NotableHouses.Title.Tooltip", entity), "colony");

            // Used without a null check below, so the entity is expected to be a StarSystem as the
            // attribute declares.
            var starSys = entity as StarSystem;

            HouseList.Clear();

            if (starSys.RulingHouse != null && VisibilityDom.IsVisible(starSys.RulingHouse))
                HouseList.Add(starSys.RulingHouse);

            for (int i = 0; i < starSys.ResidentHouseList.Count; i++)
            {
                // Skipping the ruling house here keeps it from appearing twice, since it may
                // already lead the list.
                if (starSys.ResidentHouseList[i] == starSys.RulingHouse || !VisibilityDom.IsVisible(starSys.ResidentHouseList[i]))
                    continue;
                HouseList.Add(starSys.ResidentHouseList[i]);
            }

            HouseListControl.SetData(HouseList);
        }

        class HouseItem : ListItemSubController<House>
        {
            /// <summary>
            /// Both cards are 44 high with width from the character card aspect ratio; the text box
            /// takes the width left after them.
            /// </summary>
            private static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio*44, 44);
            public const float CellHeight = 44;
            private const float Spacing = 4;

            EntityCardSubController HouseCard;
            CharacterCardSubController HeadCard;
            LabelSubController Label;

            public override void Initialize()
            {
                var houseRect = new UIRect(0, 0, CardSize);
                HouseCard = AddEntityCard(houseRect);

                var cardRect = new UIRect(houseRect.Right + Spacing, 0, CardSize);
                HeadCard = AddCharacterCard(cardRect);

                var bgRect = new UIRect(cardRect.Right + Spacing, 0, Size.Width - cardRect.Right - Spacing, CellHeight);
                AddImage(bgRect).SetColor(ColorLibrary.TextBox);

                Label = AddLabel(bgRect, TextType.RevisedDefault, TextAdjustment.Left);
            }

            public override void Update(object context, House cellData)
            {
                HouseCard.Set(cellData);
                HeadCard.SetCharacter(cellData.GetCurrentHead());
                // The label puts the house on one line and its current head on the next, joined by
                // the platform newline.
                Label.SetText(LazyText.Get(cellData, Environment.NewLine, cellData.GetCurrentHead()));
            }
        }
    }
}

/*
 * Shows a house's line of succession as a sub-panel for houses, factions and star systems, placed
 * after the members panel and before the history panel. Initialize builds the title, a separator
 * and the successor list once. Each Update then resolves the shown entity to a house and loads the
 * list with its NaturalLineOfSuccession. Every row is a SuccessorItem that draws one character
 * ribbon, so Initialize must run before Update, because Update uses the list it creates.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Utility;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance
{
    [SuggestedPanels.CanBeShownFor(typeof(House))]
    [SuggestedPanels.CanBeShownFor(typeof(Faction))]
    [SuggestedPanels.CanBeShownFor(typeof(StarSystem))]
    [After(typeof(RevisedMembersPanel))]
    [Before(typeof(RevisedHistoryPanel))]
    class HouseInheritancePanel : EntitySubPanelSubController
    {
        private const float CellSpacing = 8;
        private static readonly LazyText TitleText = LazyText.Get("Line of Succession");

        override public void Initialize()
        {
            SetTitle(TitleText);

            // The list area is 26 wider than the draw area. Rows are DrawArea.Width + 6 wide, so
            // each row leaves 20 spare on the right.
            UIRect listArea = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1);

            UISize SuccessorItemSize = new UISize(DrawArea.Width + 6, SuccessorItem.CellHeight);



            // Seperators
            ImageSubController image0;
            // The width listArea.Width - 20 equals DrawArea.Width + 6, so the separator matches
            // the row width.
            image0 = AddImage(new UIRect(0, listArea.Top, listArea.Width - 20, 1));
            image0.SetColor(ColorLibrary.Seperator);


            // Setup List Subcontroler
            AddList(SuccessorListControl = new ListSubController<Character, SuccessorItem>(Game, SuccessorItemSize), listArea, CellSpacing);
        }

        protected override void Update(object entity)
        {
            // If the entity resolves to no house, the title and list keep whatever the last
            // successful update set.
            House house = entity.GetHouse();
            if (house != null)
            {
                SetTitle(TitleText, Game.GetText("Panel.Inheritance.Title.Tooltip", house.GetDomain()));

                // Expects the house to carry a RulingHouseInheritance component.
                SuccessorListControl.SetData(house.Get<Components.RulingHouseInheritance>().NaturalLineOfSuccession);
            }
        }

        ListSubController<Character, SuccessorItem> SuccessorListControl;


        class SuccessorItem : ListItemSubController<Character>
        {
            /// <summary>
            /// Row height, also used as the list cell height when SuccessorItemSize is built.
            /// </summary>
            public const float CellHeight = 74;
            KinshipDom KinshipDom;
            CharacterRibbonSubController Ribbon;

            public override void Initialize()
            {
                KinshipDom = Game.Domains.Get<KinshipDom>();
                SetBorder(RGBColors.Transparent);

                // Inset by 2 on each side. With the 74 cell height this gives a ribbon height of
                // 70.
                Ribbon = AddCharacterRibbon(new UIRect(2, 2, Size.Width - 4, CellHeight - 4));
                Ribbon.ConfigureRibbon(
                    CharacterRibbonSection.NameBar,
                    CharacterRibbonSection.StatesBar
                    );
            }


            public override void Update(object context, Character cellData)
            {
                Ribbon.SetCharacter(cellData);
            }
        }
    }
}

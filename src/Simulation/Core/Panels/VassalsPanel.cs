/*
 * Lists the vassal houses of a house and offers a button that asks the UI manager to show that
 * house's hierarchy. Update rebuilds a reused list on every call. An archon house gets the leading
 * houses of each non-master faction in its league, followed by the ruling houses of its own
 * faction's non-capital systems. Any other house gets only the latter. Each row shows the house's
 * current head and its domain.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [DomainComponentModel.Before(typeof(RevisedHistoryPanel))]
    class VassalsPanel : EntitySubPanelSubController
    {
        const float CellSpacing = 8f;

        public override void Initialize()
        {
            base.Initialize();
            SetTitle(TitleText);

            var rulerListRect = new UIRect(0.0f, 0.0f, DrawArea.Width + 26.0f, DrawArea.Height - 48f);
            var cellSize = new UISize(DrawArea.Width + 6.0f, RulerItem.CellHeight);

            var changeRulerButton = AddButton(new UIRect(0.0f, rulerListRect.Top + 8f, 160f, 32f));
            changeRulerButton.Set("SHOW HIERARCHY");
            // The handler reads the House field when it is clicked, so it uses whichever house the
            // last Update stored.
            changeRulerButton.Clicked += delegate
            {
                Game.UIManager.RequestShowHierarchy(House);
            };

            AddImage(new UIRect(0f, rulerListRect.Top, rulerListRect.Width - 20f, 1f)).SetColor(ColorLibrary.Seperator);
            AddList(RulersList = new ListSubController<House, RulerItem>(Game, cellSize), rulerListRect, CellSpacing);
        }

        /// <summary>
        /// This one instance is reused between updates, cleared at the start of each Update, and
        /// handed to the list controller every time.
        /// </summary>
        List<House> VassalHouseList = new List<House>();
        protected override void Update(object entity)
        {
            SetTitle(TitleText, Game.GetText("Panel.Vassals.Title.Tooltip", entity), "vassalage");
            House = entity.GetHouse();

            VassalHouseList.Clear();

            // List all factions attached to the group
            if (House.IsArchon())
            {
                var league = House.GetLeague();
                foreach (var faction in league.FactionList)
                {
                    // Factions without a leading house are skipped, so the list can be shorter
                    // than the number of factions.
                    if (!faction.IsMasterFaction() && faction.GetLeadingHouse() != null)
                    {
                        VassalHouseList.Add(faction.GetLeadingHouse());
                    }
                }

                // The system rulers are added after the faction heads, so an archon's list shows
                // faction leading houses first and then the rulers of its own faction's systems.
                var masterFaction = House.GetFaction();
                foreach (var starSys in masterFaction.SystemList)
                {
                    // Capital systems and systems with no ruling house are both skipped.
                    if (starSys.IsCapitalSystem() == false
                        && starSys.RulingHouse != null)
                    {
                        VassalHouseList.Add(starSys.RulingHouse);
                    }
                }
            }
            // Faction leader only
            else
            {
                var faction = House.GetFaction();
                foreach (var starSys in faction.SystemList)
                {
                    if (starSys.IsCapitalSystem() == false
                        && starSys.RulingHouse != null)
                    {
                        VassalHouseList.Add(starSys.RulingHouse);
                    }
                }
            }

            RulersList.SetData(VassalHouseList);
        }

        House House;

        private static readonly LazyText TitleText = LazyText.Get("Vassals");

        ListSubController<House, RulerItem> RulersList;

        class RulerItem : ListItemSubController<House>
        {
            /// <summary>
            /// This fixed row height is read by the panel's Initialize to build the list's cell
            /// size.
            /// </summary>
            public const float CellHeight = 70f;

            public override void Initialize()
            {
                // The ribbon covers the whole cell, whose size comes from the cellSize the panel
                // passes to the list.
                Ribbon = AddCharacterRibbon(new UIRect(0, 0, Size));

                Ribbon.ConfigureRibbon(
                    UI.Interfaces.CharacterRibbonSection.NameBar,
                    UI.Interfaces.CharacterRibbonSection.StatesBar,
                    UI.Interfaces.CharacterRibbonSection.TextBar
                );
            }

            public override void Update(object context, House house)
            {
                var character = house.GetCurrentHead();
                Ribbon.SetCharacter(character);
                Ribbon.SetText(LazyText.Get(house.GetDomain()));
            }

            CharacterRibbonSubController Ribbon;
        }
    }
}

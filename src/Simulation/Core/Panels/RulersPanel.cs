/*
 * Shows, for a faction or a house, the faction's star systems other than its capital, with one row
 * per system holding the current ruler's character ribbon. Update resolves the faction from the
 * entity and feeds the filtered system list to the list controller. Each RulerItem fills its
 * ribbon text with the system name and, when the ruler is visible, the ruling house's military
 * strength against its maximum.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [SuggestedPanels.CanBeShownFor(typeof(Faction))]
    [SuggestedPanels.CanBeShownFor(typeof(House))]
    class RulersPanel : EntitySubPanelSubController
    {
        public override void Initialize()
        {
            SetTitle(LazyText.Get("Rulers"));
            // The list fills the whole draw area. Its rows use RulerItem.CellSize, which is static
            // and so is fixed before any panel exists.
            AddList(RulersList = new ListSubController<StarSystem, RulerItem>(Game, RulerItem.CellSize), new UIRect(0.0f, 0.0f, DrawArea), -2.0f);
        }


        protected override void Update(object entity)
        {
            var faction = entity.GetFaction();
            SetSubTitle(LazyText.Get(faction));
            SetHelpText(LazyText.Get("This is the list of rulers that are vassals of ", faction.GetCurrentLeader()));

            // Capital systems are excluded, so a faction that holds only its capital shows an
            // empty list. The faction is passed to the list as its context.
            RulersList.SetData(faction.SystemList.Where(s => !s.IsCapitalSystem()).ToList(), faction);
        }

        ListSubController<StarSystem, RulerItem> RulersList;

        class RulerItem : ListItemSubController<StarSystem>
        {
            public override void Initialize()
            {
                _visibilityDom = Game.Domains.Get<VisibilityDom>();
                _militaryDom = Game.Domains.Get<Military.MilitaryDom>();
                _relationshipsDom = Game.Domains.Get<RelationshipsDom>();

                SetBorder(Utility.RGBColors.Black);
                Ribbon = AddCharacterRibbon(RibbonRect);

                Ribbon.ConfigureRibbon(
                    UI.Interfaces.CharacterRibbonSection.NameBar,
                    UI.Interfaces.CharacterRibbonSection.StatesBar,
                    UI.Interfaces.CharacterRibbonSection.TextBar
                );
            }

            public override void Update(object context, StarSystem starSystem)
            {
                var ruler = starSystem.GetCurrentRuler();
                Ribbon.SetCharacter(ruler);

                var text = LazyText.Get();
                text.Append(starSystem);

                // military
                if (_visibilityDom.IsVisible(ruler))
                {
                    text
                        .Append(",    Military: ")
                        .Append(_militaryDom.GetStrength(starSystem.RulingHouse))
                        .Append(" / ")
                        .Append(_militaryDom.GetMaxStrength(starSystem.RulingHouse));
                }

                Ribbon.SetText(text);
            }

            VisibilityDom _visibilityDom;
            Military.MilitaryDom _militaryDom;
            RelationshipsDom _relationshipsDom;

            CharacterRibbonSubController Ribbon;

            static readonly UISize Margin = new UISize(2f, 2f);
            /// <summary>
            /// The width is the one-slot draw area less 18. The height is the 64-unit ribbon plus a
            /// 2-unit margin above and below, which gives 68.
            /// </summary>
            internal static readonly UISize CellSize = new UISize(EntitySubPanelSubController.DrawAreaByNumSlots[1].Width - 18.0f, 64.0f + Margin.Height * 2.0f);
            /// <summary>
            /// The ribbon sits 2 in from the cell's top-left corner and is 4 narrower than the
            /// cell, leaving a 2-unit gap on each side.
            /// </summary>
            static readonly UIRect RibbonRect = new UIRect(2f, 2f, CellSize.Width - 4.0f, 64.0f);

            const float HorizontalSpacing = 2.0f;
        }
    }
}

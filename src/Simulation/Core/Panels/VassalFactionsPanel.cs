/*
 * Lists a league's factions other than its master faction, with one row each showing the faction
 * leader's character ribbon. Update takes the league from the entity, filters its faction list and
 * hands the result to the list controller, with the league as context. Each VassalItem sets the
 * ribbon to the faction's current leader and, when the faction is visible, adds the faction name
 * and its number of systems.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [SuggestedPanels.CanBeShownFor(typeof(League))]
    class VassalFactionsPanel : EntitySubPanelSubController
    {
        public override void Initialize()
        {
            SetTitle(LazyText.Get("Vassal Factions"));
            AddList(VassalList = new ListSubController<Faction, VassalItem>(Game, VassalItem.CellSize), new UIRect(0.0f, 0.0f, DrawArea), -2.0f);
        }


        protected override void Update(object entity)
        {
            // The entity is expected to be a League, matching the CanBeShownFor attribute; for any
            // other type the cast gives null.
            var league = entity as League;
            SetSubTitle(LazyText.Get(league));
            SetHelpText(LazyText.Get("This is the list of vassal factions of ", league, " and their leaders"));

            // Master factions are filtered out, so a league with only its master faction shows an
            // empty list.
            VassalList.SetData(league.FactionList.Where(f => !f.IsMasterFaction()).ToList(), league);
        }

        ListSubController<Faction, VassalItem> VassalList;

        class VassalItem : ListItemSubController<Faction>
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

            public override void Update(object context, Faction faction)
            {
                var leader = faction.GetCurrentLeader();
                Ribbon.SetCharacter(leader);

                var text = LazyText.Get();

                // A hidden faction leaves the ribbon text empty, but the leader's ribbon is still
                // set.
                if (_visibilityDom.IsVisible(faction))
                {
                    text.Append(faction);
                    text.Append(", Systems: " + faction.SystemList.Count().ToString());
                }

                Ribbon.SetText(text);
            }

            VisibilityDom _visibilityDom;
            Military.MilitaryDom _militaryDom;
            RelationshipsDom _relationshipsDom;

            CharacterRibbonSubController Ribbon;

            static readonly UISize Margin = new UISize(2f, 2f);
            /// <summary>
            /// The card is 64 high and DefaultSize.Ratio times 64 wide, which keeps the default
            /// card proportions.
            /// </summary>
            static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio * 64f, 64f);
            /// <summary>
            /// The height is the 64-unit card plus a 2-unit margin top and bottom, 68 in all. The
            /// width is the one-slot draw area less 18.
            /// </summary>
            internal static readonly UISize CellSize = new UISize(EntitySubPanelSubController.DrawAreaByNumSlots[1].Width - 18.0f, CardSize.Height + Margin.Height * 2.0f);
            static readonly UISize LabelSize = UISize.HorizontalRemainder(new UISize(CellSize.Width, CardSize.Height), Margin.Width, HorizontalSpacing, CardSize);
            /// <summary>
            /// The ribbon has a fixed width of 294 rather than one derived from CellSize.
            /// </summary>
            static readonly UIRect RibbonRect = new UIRect(2f, 2f, 294f, 64f);

            const float HorizontalSpacing = 2.0f;
        }
    }
}

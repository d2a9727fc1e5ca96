/*
 * Describes one kind of entity sub-panel: the panel type to build, its button name, icon and
 * tooltip key, and a predicate over entities. IsValid unwraps a view into its underlying entity
 * before running that predicate. Create builds the panel type by reflection and hands it the game
 * and the host controller.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;
using System;

namespace Telmetra.StarDynasties.Engine.UI
{
    public class EntitySubPanelFactory
    {
        public readonly Type PanelType;
        public readonly string ButtonName;
        public readonly string ButtonIcon;
        public readonly string TooltipTextKey;

        private readonly Game Game;
        private readonly Func<Entity, bool> ValidityCheck;


        internal EntitySubPanelFactory(Game game, Type panelType, string buttonName, string buttonIcon, string tooltipTextKey, Func<Entity, bool> validityCheck)
        {
            this.Game = game;
            this.PanelType = panelType;
            this.ButtonName = buttonName;
            this.ButtonIcon = buttonIcon;
            this.TooltipTextKey = tooltipTextKey;
            this.ValidityCheck = validityCheck;
        }


        /// <summary>
        /// Only character, house, star system, faction and league views are unwrapped. Any other
        /// view, null included, returns false without calling the predicate.
        /// </summary>
        public bool IsValid(ViewBase entity)
        {
            if (entity is CharacterView character) return ValidityCheck(character.Character);
            if (entity is HouseView house) return ValidityCheck(house.House);
            if (entity is StarSystemView starSystem) return ValidityCheck(starSystem.StarSystem);
            if (entity is FactionView faction) return ValidityCheck(faction.Faction);
            if (entity is LeagueView league) return ValidityCheck(league.League);
            return false;
        }
        public IEntitySubPanelSubController Create(IEntitySubPanelController controller)
        {
            // PanelType needs a public parameterless constructor and must derive from
            // EntitySubPanelSubController. Otherwise the `as` cast yields null and the SetRefs
            // call below fails.
            var subController = Activator.CreateInstance(PanelType) as EntitySubPanelSubController;
            subController.SetRefs(this.Game, controller);
            return subController;
        }
    }
}

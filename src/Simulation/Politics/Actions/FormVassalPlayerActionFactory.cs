/*
 * Builds form-vassal actions for the player character from a context: each system in the player's
 * faction except the player's home system, the home system of a ruler other than the player, the
 * home system of a ruling house, or any star system given directly. Actions are yielded lazily,
 * and their validity is left to FormVassalAction.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class FormVassalPlayerActionFactory : PlayerActionFactory
    {
        public FormVassalPlayerActionFactory(Game game)
            : base(game)
        {
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            // The Where predicate calls GetHomeSystem for every system it tests, dropping the
            // player's seat from the list.
            foreach (StarSystem starSystem in Game.PlayerCharacter.GetFaction().SystemList.Where(s => s != Game.PlayerCharacter.GetHomeSystem()))
            {
                yield return new FormVassalAction(Game, Game.PlayerCharacter, starSystem);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // Excluding the player keeps the player's own home system from being offered as a
            // vassal target.
            if (!character.IsPlayerCharacter() && character.IsRuler())
            {
                yield return new FormVassalAction(Game, Game.PlayerCharacter, character.GetHomeSystem());
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(House house)
        {
            if (house.IsRuling())
            {
                yield return new FormVassalAction(Game, Game.PlayerCharacter, house.HomeSystem);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
        {
            // No faction or ownership check is made here, so every system passed in yields exactly
            // one action.
            yield return new FormVassalAction(Game, Game.PlayerCharacter, starSystem);
        }
    }
}

/*
 * Lists murder actions open to the player character, each aimed at a character who stands at the
 * player's current location, taken either from the player's known-character list or from one
 * character the caller names.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.MurderSys.Actions {
    internal class MurderPlayerActionFactory : PlayerActionFactory {
        public MurderPlayerActionFactory(Game game) : base(game) { }

        //================================================================================================================
        public override IEnumerable<ICharacterAction> GetActions() {
            // Characters elsewhere are filtered out, so a known character in another location
            // yields no action.
            IEnumerable<ICharacterAction> actionList =
                    from character in Game.PlayerCharacter.KnownCharacterList
                    where character.Location == Game.PlayerCharacter.Location
                    select new MurderAction(Game, Game.PlayerCharacter, character) as ICharacterAction;
            foreach (ICharacterAction action in actionList) yield return action;
        }

        //================================================================================================================
        public override IEnumerable<ICharacterAction> GetActions(Character character) {
            // Yields nothing when the given character is elsewhere; this overload does not check
            // the known-character list.
            if (character.Location == Game.PlayerCharacter.Location) yield return new MurderAction(Game, Game.PlayerCharacter, character);
        }
    }
}

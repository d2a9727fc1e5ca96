/*
 * Supplies child-permission actions: a permit and revoke pair per eligible character, plus the
 * player's resolutions to have more children or to stop. Both sequences are lazy, so eligibility
 * is checked during enumeration, not at construction.
 */
using Telmetra.StarDynasties.Engine.Actions;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.ChildrenSys.Actions {
    class ChildrenActionsFactory : PlayerActionFactory {

        PersonalDom Personal;

        /// <summary>
        /// PersonalDom is fetched once here and read by the marriage filter on every enumeration.
        /// </summary>
        public ChildrenActionsFactory(Game game) : base(game) {
            Personal = Game.Domains.Get<PersonalDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            foreach (var member in Game.PlayerHouse.LivingMemberList.Where(m => m.IsAlive() && Personal.IsMarried(m) && !m.IsPlayerCharacter() && m.Sex == BiologicalSex.Female)) {
                yield return new PermitNextChildAction(Game, Game.PlayerCharacter, member);
                yield return new RevokeNextChildPermitAction(Game, Game.PlayerCharacter, member);
            }

            yield return new ResolveToHaveMoreChildrenAction(Game, Game.PlayerCharacter);

            yield return new ResolveToStopHavingChildrenAction(Game, Game.PlayerCharacter);

        }

        /// <summary>
        /// Unlike the parameterless overload, no marriage, sex or player check filters the permit
        /// pair here; the resolve pair is added only when the character is the player.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character) {
            yield return new PermitNextChildAction(Game, Game.PlayerCharacter, character);
            yield return new RevokeNextChildPermitAction(Game, Game.PlayerCharacter, character);

            if (character.IsPlayerCharacter()) {
                yield return new ResolveToHaveMoreChildrenAction(Game, Game.PlayerCharacter);

                yield return new ResolveToStopHavingChildrenAction(Game, Game.PlayerCharacter);
            }

        }

    }
}

/*
 * Builds suggest-illicit-romance actions where the player character is always the initiator: one
 * for each known character, or a single one for a given character.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.RomanceSys.Actions
{
   

    class SuggestIllicitRomancePlayerActionFactory : PlayerActionFactory
    {

        RomanceDom Romance;

        public SuggestIllicitRomancePlayerActionFactory(Game game)
            : base(game)
        {
            Romance = Game.Domains.Get<RomanceDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            // Because this is an iterator, the known-character list is read while the caller
            // enumerates.
            foreach (var character in Game.PlayerCharacter.KnownCharacterList)
            {
                yield return new SuggestIllicitRomanceAction(this.Game,Game.PlayerCharacter, character);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {

            // The target is not checked against the known-character list here.
            yield return new SuggestIllicitRomanceAction(this.Game,Game.PlayerCharacter, character);
        }
    }
}

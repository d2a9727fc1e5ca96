/*
 * Supplies end-romance actions for the player character, either one per current romantic partner
 * or one aimed at a given character, each built as an EndRomanceAction with the player as actor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.RomanceSys.Actions
{
    internal class EndRomancePlayerActionFactory : PlayerActionFactory
    {
        private RomanceDom Romance;

        public EndRomancePlayerActionFactory(Game game) : base(game)
        {
            Romance = Game.Domains.Get<RomanceDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            // The using block sits inside the iterator, so the pooled partner list is released
            // only when enumeration finishes or the enumerator is disposed; a foreach does both.
            using (var partners = Romance.GetRomanticPartners(Game.PlayerCharacter))
            {
                for (int i = 0; i < partners.Count; ++i)
                {
                    yield return new EndRomanceAction(Game, Game.PlayerCharacter, partners[i]);
                }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // No partnership check is made here; an action is yielded for whatever character is
            // passed in.
            yield return new EndRomanceAction(Game, Game.PlayerCharacter, character);
        }
    }
}

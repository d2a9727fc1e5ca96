/*
 * Supplies the player's ask-to-join actions. The parameterless GetActions goes through the
 * player's known characters and yields an AskToJoinAction for every one that CanAskToJoinHouse
 * does not hide, so actions rated InvalidShow are still offered. The per-character overload yields
 * one action with no check at all.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseMembership.AskToJoin
{
    internal class AskToJoinPlayerActionFactory : PlayerActionFactory
    {
        private HouseMembershipDom HouseMembershipDom;

        public AskToJoinPlayerActionFactory(Game game)
            : base(game)
        {
            HouseMembershipDom = Game.Domains.Get<HouseMembershipDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++)
            {
                // No reason text is collected here, because only whether the result is InvalidHide
                // matters for this filter.
                if (HouseMembershipDom.AskToJoin.CanAskToJoinHouse(Game.PlayerCharacter, Game.PlayerCharacter.KnownCharacterList[i], null) == VisibleValidity.InvalidHide)
                    continue;
                yield return new AskToJoinAction(Game, Game.PlayerCharacter, Game.PlayerCharacter.KnownCharacterList[i]);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            yield return new AskToJoinAction(Game, Game.PlayerCharacter, character);
        }
    }
}

/*
 * Produces depose-leader actions for the player character from each place they can be asked for:
 * the player's league, a leader character, a leading house or a capital system. Every action it
 * yields names the player character as the actor, whatever entity was passed in. The methods are
 * iterators, so nothing is built until the sequence is enumerated, and an entity that fails its
 * check yields an empty sequence.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DeposeLeaderPlayerActionFactory : PlayerActionFactory
    {
        public DeposeLeaderPlayerActionFactory(Game game) : base(game)
        {
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            var league = Game.PlayerCharacter.GetLeague();
            // A player character without a league gets no actions; otherwise one action is made
            // for each faction in the league's list.
            if (league != null)
                foreach (var faction in league.FactionList)
                    yield return new DeposeLeaderAction(Game, Game.PlayerCharacter, faction);
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // The character passed in only selects the faction; the actor is still the player
            // character.
            if (character.IsLeader())
                yield return new DeposeLeaderAction(Game, Game.PlayerCharacter, character.GetFaction());
        }

        public override IEnumerable<ICharacterAction> GetActions(House house)
        {
            if (house.IsLeading())
                yield return new DeposeLeaderAction(Game, Game.PlayerCharacter, house.GetFaction());
        }

        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
        {
            // Only a capital system yields an action, aimed at the system's owning faction.
            if (starSystem.IsCapitalSystem())
                yield return new DeposeLeaderAction(Game, Game.PlayerCharacter, starSystem.Faction);
        }
    }
}

/*
 * Builds depose-ruler actions for the player character against star systems, picked from a
 * context: every system in the player's faction, the home system of a ruling character or ruling
 * house, or any system that belongs to a faction. Actions are yielded lazily, and none is checked
 * for validity here.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DeposeRulerPlayerActionFactory : PlayerActionFactory
    {
        public DeposeRulerPlayerActionFactory(Game game)
            : base(game)
        {
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            // The faction's system list is read only when the caller iterates, and each system
            // gets one action, the player's own systems included.
            foreach (StarSystem starSystem in Game.PlayerCharacter.GetFaction().SystemList)
            {
                yield return new DeposeRulerAction(Game, Game.PlayerCharacter, starSystem);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            if (character.IsRuler())
            {
                yield return new DeposeRulerAction(Game, Game.PlayerCharacter, character.GetHomeSystem());
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(House house)
        {
            if (house.IsRuling())
            {
                yield return new DeposeRulerAction(Game, Game.PlayerCharacter, house.HomeSystem);
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
        {
            // A system with no faction yields nothing, so unowned systems never offer a depose
            // option.
            if (starSystem.Faction != null)
            {
                yield return new DeposeRulerAction(Game, Game.PlayerCharacter, starSystem);
            }
        }
    }
}

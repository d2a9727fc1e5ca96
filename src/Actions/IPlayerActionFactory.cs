/*
 * Supplies the actions available for a target, with one overload for each kind of target plus a
 * parameterless one. The base factory returns an empty sequence from every overload, so a subclass
 * overrides only the targets it handles. GetDomainActions combines a house's faction and league
 * actions through these virtual overloads.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Actions
{
    internal interface IPlayerActionFactory
    {
        IEnumerable<ICharacterAction> GetActions();
        IEnumerable<ICharacterAction> GetActions(Character character);
        IEnumerable<ICharacterAction> GetActions(House house);
        IEnumerable<ICharacterAction> GetActions(StarSystem starSystem);
        IEnumerable<ICharacterAction> GetActions(Faction faction);
        IEnumerable<ICharacterAction> GetActions(League league);
    }

    class PlayerActionFactory : IPlayerActionFactory
    {
        /// <summary>
        /// The game passed in at construction, kept for subclasses to use.
        /// </summary>
        protected readonly Game Game;

        public PlayerActionFactory(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// Empty by default; a subclass overrides this to supply general actions.
        /// </summary>
        public virtual IEnumerable<ICharacterAction> GetActions()
        {
            return Enumerable.Empty<ICharacterAction>();
        }

        public virtual IEnumerable<ICharacterAction> GetActions(Character character)
        {
            return Enumerable.Empty<ICharacterAction>();
        }

        public virtual IEnumerable<ICharacterAction> GetActions(House house)
        {
            return Enumerable.Empty<ICharacterAction>();
        }

        public virtual IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
        {
            return Enumerable.Empty<ICharacterAction>();
        }

        public virtual IEnumerable<ICharacterAction> GetActions(Faction faction)
        {
            return Enumerable.Empty<ICharacterAction>();
        }

        public virtual IEnumerable<ICharacterAction> GetActions(League league)
        {
            return Enumerable.Empty<ICharacterAction>();
        }

        /// <summary>
        /// Lazy iterator, so the house's rank is checked only when the sequence is enumerated. A
        /// leading house gets its faction's actions, and an archon house then gets its league's
        /// actions. A house that is both gets both lists in that order, and a house that is neither
        /// gets an empty sequence.
        /// </summary>
        protected IEnumerable<ICharacterAction> GetDomainActions(House house)
        {
            if (house.IsLeading())
            {
                // Goes through the virtual overload, so a subclass's faction actions are what is
                // yielded.
                foreach (var characterAction in GetActions(house.GetFaction()))
                {
                    yield return characterAction;
                }
            }

            if (house.IsArchon())
            {
                foreach (var characterAction in GetActions(house.GetLeague()))
                {
                    yield return characterAction;
                }
            }
        }
    }
}

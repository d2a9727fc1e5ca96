/*
 * Offers the player character a council-removal action against council members. With no argument,
 * it builds one action per council member of the player's house. With a character given, it builds
 * a single action for that character.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;

namespace Telmetra.StarDynasties.Engine.Roles.Actions
{
    internal class RemoveFromCouncilPlayerActionFactory
        : PlayerActionFactory
    {
        #region Fields
        private RolesDom Roles;
        #endregion

        #region Initialization
        public RemoveFromCouncilPlayerActionFactory(Game game)
            : base(game)
        {
            Roles = this.Game.Domains.Get<RolesDom>();
        }
        #endregion

        #region Interface: IPlayerActionFactory
        public override IEnumerable<ICharacterAction> GetActions()
        {
            // Yields nothing when the player's house has no council members.
            foreach (var character in Roles.GetCouncilMembers(Game.PlayerHouse))
            {
                yield return new RemoveFromCouncilAction(
                    Game,
                    Game.PlayerCharacter,
                    character);
            }
        }

        /// <summary>
        /// This overload yields an action whatever the given character's council status, unlike the
        /// parameterless overload, which draws only from current members.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            yield return new RemoveFromCouncilAction(
                Game,
                Game.PlayerCharacter,
                character);
        }
        #endregion
    }
}

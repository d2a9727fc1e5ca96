/*
 * Builds the punishment actions the player character can choose against other characters.
 * Characters at the player's location get execute, exile and torture, and rulers elsewhere get a
 * levy fine. Validity is not checked here; each action answers that through its own
 * GetValidityExt.
 */
namespace Telmetra.StarDynasties.Engine.Punishment.Actions
{
    using System.Collections.Generic;

    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions;

    internal class PunishmentPlayerActionFactory : PlayerActionFactory
    {
        #region Constructors and Finalizers

        public PunishmentPlayerActionFactory(Game game) : base(game)
        {
        }

        #endregion

        #region Methods

        public override IEnumerable<ICharacterAction> GetActions()
        {
            // Lazy iterator, so new action objects are built on each enumeration, and only
            // characters in the player's known list are considered.
            foreach (var character in this.Game.PlayerCharacter.KnownCharacterList)
            {
                // The location test comes first, so a ruler at the player's location gets the
                // three direct punishments but not the fine.
                if (character.Location == this.Game.PlayerCharacter.Location)
                {
                    yield return new ExecuteAction(this.Game, this.Game.PlayerCharacter, character);
                    yield return new ExileCharacterAction(this.Game, this.Game.PlayerCharacter, character);
                    yield return new TortureAction(this.Game, this.Game.PlayerCharacter, character);
                }
                else if (character.IsRuler())
                {
                    yield return new LevyFineAction(this.Game, this.Game.PlayerCharacter, character);
                }
            }

            yield break;
        }

        /// <summary>
        /// Applies the same rule to a single character, which need not be in the known list.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            if (character.Location == this.Game.PlayerCharacter.Location)
            {
                yield return new ExecuteAction(this.Game, this.Game.PlayerCharacter, character);
                yield return new ExileCharacterAction(this.Game, this.Game.PlayerCharacter, character);
                yield return new TortureAction(this.Game, this.Game.PlayerCharacter, character);
            }
            else if (character.IsRuler())
            {
                yield return new LevyFineAction(this.Game, this.Game.PlayerCharacter, character);
            }

            yield break;
        }

        #endregion
    }
}

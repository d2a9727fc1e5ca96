/*
 * Rebuilds the player's starting state from the new-game config. It clears the player's traits and
 * seven terrain flags on the home system, resets the home system's installations and applies each
 * chosen starting trait. Then it deherits both parents from the player and reherits the rest of
 * their descendants.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.Customization
{
    internal class TraitCustomizer
    {
        private readonly Game Game;

        public TraitCustomizer(Game game)
        {
            Game = game;
        }

        public void Do(GameConfig config)
        {
            Game.PlayerCharacter.Get<CharacterTraits>().Clear();

            EntityFlags homeFlags = Game.PlayerHouse.HomeSystem.Get<EntityFlags>();
            homeFlags.RemoveFlag("TerrainNebula", true);
            homeFlags.RemoveFlag("TerrainAsteroidBelt", true);
            homeFlags.RemoveFlag("TerrainGasGiant", true);
            homeFlags.RemoveFlag("TerrainLowGravityMoon", true);
            homeFlags.RemoveFlag("TerrainMineralRich", true);
            homeFlags.RemoveFlag("TerrainOrbitalStation", true);
            homeFlags.RemoveFlag("TerrainShipyard", true);

            // The home system gets the player's set of installations before the installation
            // starting traits below add theirs.
            Game.PlayerHouse.HomeSystem.Get<StarInstallations>().NewGameResetForPlayer();

            for (int i = 0; i < config.ChosenStartingTraitList.Count; i++)
            {
                (config.ChosenStartingTraitList[i] as IStartingTraitInternal).Apply(Game);
            }

            Character fatherCharacter = Game.PlayerCharacter.Father;
            if (fatherCharacter != null)
            {
                // Parents are changed only after the starting traits are applied, so Deherit
                // receives the player with the final trait set.
                fatherCharacter.Get<CharacterTraits>().Deherit(Game.PlayerCharacter);
            }

            Character motherCharacter = Game.PlayerCharacter.Mother;
            if (motherCharacter != null)
            {
                motherCharacter.Get<CharacterTraits>().Deherit(Game.PlayerCharacter);
            }

            if (fatherCharacter != null)
            {
                // The descendant passes run only after both Deherit calls, so the reherited
                // relatives see both parents already updated.
                FixDescendants(fatherCharacter, Game.PlayerCharacter);
            }

            if (motherCharacter != null)
            {
                FixDescendants(motherCharacter, Game.PlayerCharacter);
            }
        }

        /// <summary>
        /// Every descendant except the excluded character is reherited before its own children, and
        /// the recursion still passes through the excluded character to reach its children. A full
        /// sibling is a child of both parents, so it is reherited once per parent call.
        /// </summary>
        private void FixDescendants(Character character, Character exceptCharacter)
        {
            for (int i = 0; i < character.ChildList.Count; i++)
            {
                if (character.ChildList[i] != exceptCharacter)
                {
                    character.ChildList[i].Get<CharacterTraits>().Reherit();
                }

                FixDescendants(character.ChildList[i], exceptCharacter);
            }
        }
    }
}

/*
 * Applies the player's start-screen choices to the already generated player character, house and
 * faction. With a portrait, the character name is split at its first space. If the portrait keeps
 * the character's sex, the character is reset in place. Otherwise the spouse takes the opposite
 * sex and re-inherits appearance, the children take the new last name, and the character takes the
 * portrait's sex. Flag, house and faction names, role skills and tactics follow, and the
 * last-name, genetic and trait customizers run last so they see the final player state.
 */
using Telmetra.StarDynasties.Engine.Appearance.Components;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Personal;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.Customization;

internal class CustomizeStart
{
    public readonly LastNameCustomizer LastNameCustomizer;
    
    private readonly Game Game;
    private readonly GeneticCustomizer GeneticCustomizer;
    private readonly TraitCustomizer TraitCustomizer;

    public CustomizeStart(Game game)
    {
        Game = game;
        LastNameCustomizer = new(Game);
        GeneticCustomizer = new(Game);
        TraitCustomizer = new(Game);
    }

    public void Do(GameConfig config)
    {
        if (config.PlayerPortrait != null)
        {
            string firstName = null;
            string lastName = null;

            int spaceIndex = config.CharacterName.IndexOf(' ');
            if (spaceIndex != -1)
            {
                // The first substring keeps the space and Trim drops it: "Ada Lee" gives index 3,
                // first name "Ada" and last name "Lee", while "Ada Lee Ray" gives last name "Lee
                // Ray". With no space both names stay null and are passed to Reset as null.
                firstName = config.CharacterName.Substring(0, spaceIndex + 1).Trim();
                lastName = config.CharacterName.Substring(spaceIndex).Trim();
            }

            if (Game.PlayerCharacter.Sex == config.PlayerPortrait.Sex)
            {
                Game.PlayerCharacter.Reset(
                    Game.PlayerCharacter.BirthDate, 
                    Game.PlayerCharacter.Sex, 
                    Game.PlayerCharacter.Father, 
                    Game.PlayerCharacter.Mother, 
                    lastName, 
                    firstName);
            }
            else
            {
                Character spouse = Game.Domains.Get<PersonalDom>().GetSpouse(Game.PlayerCharacter);
                // The spouse keeps birth date, parents and first name, flips sex and takes the
                // player's new last name; its appearance is then re-inherited.
                spouse.Reset(spouse.BirthDate, spouse.Sex == BiologicalSex.Male ? BiologicalSex.Female : BiologicalSex.Male, spouse.Father, spouse.Mother, lastName, spouse.FirstName);
                spouse.Get<AppearanceComponent>().Reherit();
                
                using PooledList<Character> children = Game.PlayerCharacter.ChildList.ToPooledList();
                for (int i = 0; i < children.Count; i++)
                {
                    Character child = children[i];
                    // Each child keeps birth date, sex and first name and takes the new last name.
                    child.Reset(child.BirthDate, child.Sex, child.Mother, child.Father, lastName, child.FirstName);
                }
                
                Game.PlayerCharacter.Reset(Game.PlayerCharacter.BirthDate, config.PlayerPortrait.Sex, Game.PlayerCharacter.Father, Game.PlayerCharacter.Mother, lastName, firstName);
            }

            Game.PlayerCharacter.Get<AppearanceComponent>().CopyFrom(config.PlayerPortrait);
        }

        if (config.Flag != null)
            Game.PlayerHouse.SetFlag(config.Flag);

        // A house or faction name that is null, empty or only whitespace leaves the existing name;
        // otherwise the trimmed text is stored.
        if (config.HouseName != null && config.HouseName.Trim().Length > 0)
            ((IHouseDataAccess)Game.PlayerHouse).SetName(config.HouseName.Trim());

        if (config.FactionName != null && config.FactionName.Trim().Length > 0)
        {
            ((IFactionDataAccess)Game.PlayerHouse.GetFaction()).SetName(config.FactionName.Trim());
        }

        Game.PlayerCharacter.Get<CharacterRoles>().ResetPlayer(config.PlayerSkillStrength);

        Game.PlayerCharacter.Get<CharacterCombat>().ResetTactics();
        
        LastNameCustomizer.FixKinTree(Game.PlayerCharacter);
        GeneticCustomizer.FixKinTree(Game.PlayerCharacter);
        TraitCustomizer.Do(config);
    }
}

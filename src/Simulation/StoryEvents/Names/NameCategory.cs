/*
 * Kinds of name lists: character first names split by sex, character last names, star system names
 * and faction names.
 */
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Names
{
    [Obfuscation(Exclude = true)]
    internal enum NameCategory
    {
        MaleCharacterFirstNames,
        FemaleCharacterFirstNames,
        CharacterLastNames,
        StarSystemNames,
        FactionNames,
    }
}

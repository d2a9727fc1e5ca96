/*
 * Builds a full name from one random number, which picks both a first name by biological sex and a
 * last name.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Names
{
    public static class CharacterNameGenerator
    {
        private static readonly CharacterNames CharacterNames = new CharacterNames(null);

        public static string GetName(int randomNumber, BiologicalSex sex)
        {
            return CharacterNames.GetFirstName(randomNumber, sex) + " " + CharacterNames.GetLastName(randomNumber);
        }
    }
}

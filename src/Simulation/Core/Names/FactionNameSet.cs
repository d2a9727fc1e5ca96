/*
 * Uses one shared FactionNames built with a null StoryEventsDom: the random number picks a key,
 * and that key then gives both the formatted name and its gender.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Names
{
    public static class FactionNameSet
    {
        private static readonly FactionNames FactionNames = new FactionNames(null);

        public static void GetNameAndGender(int randomNumber, string founderLastName, out string name, out LanguageGender gender)
        {
            var key = FactionNames.GetKey(randomNumber);
            name = FactionNames.GetName(key, founderLastName);
            gender = FactionNames.GetGender(key);
        }
    }
}

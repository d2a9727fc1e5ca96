/*
 * Faction naming: a key is picked by random number and then turned into a display name with a
 * founder's last name, plus a grammatical gender.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Names
{
    internal interface IFactionNames
    {
        string InferEarlyAccessKey(string factionName, out string founderLastName);
        string GetKey(int randomNumber);
        string GetName(string key, string founderLastName);
        LanguageGender GetGender(string key);
    }
}

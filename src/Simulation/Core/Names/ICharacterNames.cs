/*
 * Chooses character first names by sex, and last names, from a random number.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Names
{
    internal interface ICharacterNames
    {
        string GetFirstName(int randomNumber, BiologicalSex sex);
        string GetLastName(int randomNumber);
    }
}

/*
 * Two values, Male and Female, used for a portrait's Sex.
 */
namespace Telmetra.StarDynasties.Engine
{
    public enum BiologicalSex
    {
        Male,
        Female,
    }
}

/*
 * Three difficulty levels: Easy, Medium and Hard.
 */
namespace Telmetra.StarDynasties.Engine
{
    public enum Difficulty
    {
        Easy,
        Medium,
        Hard
    }
}

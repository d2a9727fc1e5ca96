/*
 * Three starting strengths: Weak, Average and Strong.
 */
namespace Telmetra.StarDynasties.Engine
{
    public enum StartingPositionStrength
    {
        Weak,
        Average,
        Strong,
    }
}

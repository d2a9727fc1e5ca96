/*
 * Languages the engine supports, with English as the zero default.
 */
namespace Telmetra.StarDynasties.Engine
{
    public enum Language
    {
        English,
        German,
    }
}

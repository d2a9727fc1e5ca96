/*
 * Grammatical gender of a word, with Neutral as the zero default.
 */
namespace Telmetra.StarDynasties.Engine.Text
{
    public enum LanguageGender
    {
        Neutral,
        Male,
        Female,
    }
}

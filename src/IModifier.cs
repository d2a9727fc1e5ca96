/*
 * Text element with a token name and an opposed token name. It tests whether a character has the
 * attribute toward a related character.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine
{
    interface IModifier : ITextElement
    {
        string TokenName { get; }
        string OpposedTokenName { get; }

        bool HasAttribute(Character character, Character relatedCharacter);
    }
}

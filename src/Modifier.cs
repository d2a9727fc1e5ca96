/*
 * A named, displayable modifier that tests whether a character has some attribute, optionally
 * relative to another character. The display members have protected setters so subclasses can fill
 * them. The test is delegated to one of two optional predicates: the pairwise check is used when
 * present, otherwise the single-character check, and the result is false when neither is set.
 */
using System;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine 
{
    class Modifier : IModifier, ITextElement
    {
        public string TokenName { get; protected set; }
        public virtual string OpposedTokenName { get; protected set;  }
        public virtual LazyText SubText { get; protected set; }
        public string Text { get; protected set; }
        public IImage Image { get; protected set; }
        public object ContextObject { get; protected set; }

        Func<Character, Character, bool> HasAttributeCheck { get; set; }
        Func<Character, bool> HasSimpleAttributeCheck { get; set; }

        /// <summary>
        /// Leaves every member null, so HasAttribute returns false unless a subclass overrides it.
        /// </summary>
        public Modifier()
        {}
        
        public Modifier(
            string tokenName, 
            string text, 
            IImage image, 
            LazyText subText, 
            object contextObject,
            Func<Character, Character, bool> hasAttributeCheck, 
            Func<Character, bool> hasSimpleAttributeCheck)
        {
            TokenName = tokenName;
            Text = text;
            Image = image;
            SubText = subText;
            ContextObject = contextObject;
            HasAttributeCheck = hasAttributeCheck;
            HasSimpleAttributeCheck = hasSimpleAttributeCheck;
        }

        /// <summary>
        /// Pairwise-only form; for a plain Modifier, HasAttribute(character) then always returns
        /// false.
        /// </summary>
        public Modifier(string tokenName, string text, IImage image, LazyText subText, object contextObject, 
             Func<Character, Character, bool> hasAttributeCheck)
            : this(tokenName, text, image, subText, contextObject, hasAttributeCheck, null)
        { }
        
        /// <summary>
        /// Single-character form; the two-argument HasAttribute then ignores the related character
        /// and uses this check.
        /// </summary>
        public Modifier(string tokenName, string text, IImage image, LazyText subText, object contextObject,
            Func<Character, bool> hasSimpleAttributeCheck)
            : this(tokenName, text, image, subText, contextObject, null, hasSimpleAttributeCheck)
        { }

        public override string ToString()
        {
            return TokenName;
        }

        public virtual bool HasAttribute(Character character, Character relatedCharacter)
        {
            // relatedCharacter may be null, which FilterModifierImpactsFor passes by default; the
            // pairwise check receives it unchanged.
            if (HasAttributeCheck != null)
                return HasAttributeCheck(character, relatedCharacter);
            else
                return HasAttribute(character);
        }

        public virtual bool HasAttribute(Character character)
        {
            return HasSimpleAttributeCheck != null && HasSimpleAttributeCheck(character);
        }
    }
}

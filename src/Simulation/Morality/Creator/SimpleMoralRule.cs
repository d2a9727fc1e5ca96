/*
 * Editor node describing one moral rule as four fixed children: a description string, a strength
 * number, an opinion description string and a modifier string. The constructor builds the children
 * and sets how each is serialized. Strength turns the number child into a whole number for
 * callers.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Creator
{
    [UseReadableName("Moral Rule")]
    class SimpleMoralRule : StoryParentNode
    {
        /// <summary>
        /// The children are kept as fields so the constructor can adjust their serialization and
        /// Strength can read the number child.
        /// </summary>
        private StoryStringNode Description;
        private StoryNumberNode StrengthNode;
        private StoryStringNode OpinionDescription;
        private StoryStringNode ModifierImpact;

        public int Strength
        {
            // Math.Round uses round-half-to-even by default. A value of 2.5 becomes 2, 3.5 becomes
            // 4 and -2.5 becomes -2, before the cast to int.
            get { return (int)Math.Round(StrengthNode.GetValue()); }
        }

        public SimpleMoralRule()
            : base(null, null)
        {
            // The node is serialized under the key "MoralRule".
            Serialization.TextKeyName = "MoralRule";

            string desc = "This will be shown under the moral act as the \"moral law\" that has been broken by\r\n"
                + "committing the act, e.g. \"Thou shalt not kill\"\r\n\r\n"
                + "In the case of a favour or Thou Shalt, it should describe the way the character has\r\n"
                + "gone above and beyond expectations, e.g. \"Gave away all their possessions\"";
            AddFixedChild(Description = new StoryStringNode(StringPropertySize.Small, false, null, "Description", desc, null));
            // The description is stored as a text attribute, not as a child element.
            Description.Serialization.Mode = SerializationMode.TextAttribute;

            // The numeric arguments 0, -10 and 10 are passed as given; Strength rounds whatever
            // value the node returns.
            AddFixedChild(StrengthNode = new StoryNumberNode("Strength", 0.0f, -10f, 10.0f));

            string opinionDesc = "This will be shown within the list of opinions that other characters have of the\r\n"
                + "actor committing the moral act.  It is only relevant for moral rules that complement\r\n"
                + "the act type, not mitigated factors.";
            AddFixedChild(OpinionDescription = new StoryStringNode(StringPropertySize.Small, true, null, "Opinion Description", opinionDesc, null));
            // The opinion description uses the same text-attribute mode as the description.
            OpinionDescription.Serialization.Mode = SerializationMode.TextAttribute;

            // The pattern matches any character other than ASCII letters, '+', '-', ';' and ','.
            // The commas inside the class are literal, so the comma counts as allowed too.
            // 'Proud++;Friendly-;IsRuler+' contains no matching character, while a space or a
            // digit would match.
            AddFixedChild(ModifierImpact = new StoryStringNode(StringPropertySize.Small, true, @"[^a-z,A-Z,+,\-,;]", "Modifiers",
                @"This allows you to modify the opinion felt by other characters based on their properties" + Environment.NewLine + Environment.NewLine
                + "Example usage: 'Proud++;Friendly-;IsRuler+'" + Environment.NewLine + Environment.NewLine
                + "This would make the emotion stronger in intensity if the character is " + Environment.NewLine
                + "proud and/or a ruler, and weaker in intensity if the character is friendly" + Environment.NewLine + Environment.NewLine
                + "The string must contain a list of modifiers, each suffixed by an intensity " + Environment.NewLine
                + @"modifier ('++','+','','-','--'), and seperated by ';'" + Environment.NewLine + Environment.NewLine
                + "Valid modifiers are traits, and the following;" + Environment.NewLine
                + "   IsArchon" + Environment.NewLine
                + "   IsLeader" + Environment.NewLine
                + "   IsRuler" + Environment.NewLine
                + "   IsHead" + Environment.NewLine
                + "   SameHouse" + Environment.NewLine
                + "   SameSystem" + Environment.NewLine
                + "   SameFaction" + Environment.NewLine
                + "   SameLeague" + Environment.NewLine
                + "   SameKin", null));
            ModifierImpact.Serialization.Mode = SerializationMode.TextAttribute;
            // The modifiers are serialized under the identifier "ModifierImpact", while the name
            // passed to the constructor is "Modifiers".
            ModifierImpact.Serialization.IdentifierName = "ModifierImpact";
        }
    }
}

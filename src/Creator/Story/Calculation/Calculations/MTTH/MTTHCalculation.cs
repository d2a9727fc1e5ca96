/*
 * Turns a mean-time-to-happen figure into a per-turn probability, and also provides two rarity
 * nodes that each return a fixed constant meant to be multiplied into such a figure.
 * MTTHCalculation inherits the product of its dynamic children from MultiplyCalculation,
 * multiplies it by its own Base Value child and a hidden constructor factor, then inverts the
 * result into a probability capped at 1. Each rarity class has one selector child and maps the
 * chosen level to a number.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations.MTTH {

    [UseReadableName("Math - Probability from MTTH")]
    internal class MTTHCalculation : MultiplyCalculation {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MTTHCalculation));
       
        private const string _helpInfo = 
            "Multiplies the base value with the value from each child to work out how often \r\n" +
            "an event will occur across the times when it is possible.  Returns a probability \r\n" +
            "value per turn.\r\n\r\n" +
            "An MTTH of 0 means the event will always happen. A negative MTTH means the event\r\n" +
            "will never happen.";

        /// <summary>
        /// Offers filter and property-range multiplier calculations but no plain numeric
        /// properties, and drops the MTTHCalculation blueprint so a child cannot be another MTTH
        /// node; one instance is shared by every node.
        /// </summary>
        private static StoryCalculationFactory MTTHCalculationFactory = new StoryCalculationFactory(false, true, true,
            "MTTHCalculation");
        /// <summary>
        /// An extra factor applied inside GetValue but not shown as a child; the parameterless
        /// constructor sets it to 1.
        /// </summary>
        private float HiddenMultiplier;
        private StoryNumberNode BaseValue;

        public MTTHCalculation() : this("Probability from MTTH", _helpInfo, 1) {
        }

        /// <summary>
        /// A null helpInfo falls back to the same text as _helpInfo.
        /// </summary>
        public MTTHCalculation(string name, string helpInfo, float hiddenMultiplier) : base(name, helpInfo ??

            "Multiplies the base value with the value from each child to work out how often \r\n" +
            "an event will occur across the times when it is possible.  Returns a probability \r\n" +
            "value per turn.\r\n\r\n" +

            "An MTTH of 0 means the event will always happen. A negative MTTH means the event\r\n" +
            "will never happen.") {

            // The base receives the name as given, so a null name is replaced here after base
            // construction.
            if (name == null) {
                Name = "Probability from MTTH";
            }

            // Must follow the base constructors: StoryCollectionCalcNode and then
            // MultiplyCalculation each set DynamicChildFactory first, and this assignment replaces
            // theirs.
            Serialization.DynamicChildFactory = MTTHCalculationFactory;
            HiddenMultiplier = hiddenMultiplier;

            // A fixed child, so it is not among the dynamic children that the inherited GetValue
            // multiplies; it is applied separately below.
            AddFixedChild(BaseValue = new StoryNumberNode("Base Value", 0, -1, float.MaxValue));
        }

        public override float GetValue() {
            float baseMTTH = BaseValue.GetValue();
            // The product of the dynamic children, or 1 when there are none, since
            // MultiplyCalculation starts from 1.
            float mthhMult = base.GetValue();

            // Example: Base Value 10, children product 2 and hidden multiplier 1 give 20.
            float mtthYears = baseMTTH * mthhMult * HiddenMultiplier;
            

            // A negative figure means never, so the probability is 0; zero means always, so it is
            // 1.
            if (mtthYears < 0) {
                return 0;
            } else if (mtthYears == 0) {
                return 1;
            } else {
                // Figures below 1 would give more than 1 (0.5 gives 2), so Min caps the
                // probability at 1; a figure of 20 gives 0.05.
                return Math.Min(1, 1 / mtthYears);
            }
        }
    }


    // Each level picked should describe to the editor the frequency in which the event would happen, 
    // if the context were present every gathering.
    [UseReadableName("MTTH Rarity (Gatherings)")]
    internal class MTTHRarityGatheringsCalculation : StoryParentNode, IStoryCalculation {
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum Level {
            Common, Uncommon, Rare
        }

        /// <summary>
        /// The level chosen here is the only input GetValue reads.
        /// </summary>
        private readonly StoryEnumSelectionNode<Level> LevelSelector;

        public MTTHRarityGatheringsCalculation() : base() {
            HelpInfo = "The MTTH (Gatherings) Rarity calculation provides an externally tuned constant \r\n" +
                "by which to manage the frequency of a gatherings event, removing the need to \r\n" +
                "balance each event individually. The levels themselves do not hold an absolute \r\n" +
                "meaning, but are a way to define the relative rarity of the event. However it \r\n" +
                "may be useful to think of 'Rare' as events that happen once in a full game.\r\n" +

                "\r\n" +

                "Notes on proper usage;\r\n" +
                "- the remainder of the MTTH calculation must be balanced around 1 (i.e. likely \r\n" +
                "to happen every turn the context matches).\r\n" +
                "- the calculation is balanced around events whose context matches every gathering. \r\n" +
                "If the context of an event comes along rarely, you may wish to use a more \r\n" +
                "frequent level to compensate (i.e.the overall occurrence of the event may be \r\n" +
                "the same as other Rares, but to achieve that you need to say that when the \r\n" +
                "infrequent opportunity for this to happen comes along, it is then Common).";

            AddFixedChild(LevelSelector = new StoryEnumSelectionNode<Level>());
        }

        public float GetValue() {
            // Common returns 10 and Uncommon 20; Rare, or any other value, falls to the default of
            // 40, so each level doubles the previous one.
            switch (LevelSelector.GetSelectedItem()) {
                case Level.Common:
                    return 10;
                case Level.Uncommon:
                    return 20;
                default:
                    return 40;
            }
        }
    }


    // Levels match appoximate MTTH impact levels, as per the MTTH Impact calculator.
    [UseReadableName("MTTH Rarity (in Years)")]
    internal class MTTHYearsRarityCalculation : StoryParentNode, IStoryCalculation {
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum Level {
            Common, Uncommon, Rare
        }

        private readonly StoryEnumSelectionNode<Level> LevelSelector;

        public MTTHYearsRarityCalculation() : base() {
            HelpInfo = "The MTTH (in Years) Rarity calculation provides an externally tuned constant by \r\n" +
                "which to manage the frequency of a player-centric event, removing the need to \r\n" +
                "balance each event individually. The levels themselves do not hold an absolute \r\n" +
                "meaning, but are a way to define the relative rarity of the event. However it \r\n" +
                "may be useful to think of 'Rare' as events that happen once in a full game, \r\n" +
                "even if the context matches every turn.\r\n" +

                "\r\n" +

                "Notes on proper usage;\r\n" +
                "- the remainder of the MTTH calculation must be balanced around 1 (i.e. likely \r\n" +
                "to happen every turn the context matches).\r\n" +
                "- the calculation is balanced around events whose context matches every turn. \r\n" +
                "If the context of an event comes along rarely, you may wish to use a more \r\n" +
                "frequent level to compensate (i.e.the overall occurrence of the event may be \r\n" +
                "the same as other Rares, but to achieve that you need to say that when the \r\n" +
                "infrequent opportunity for this to happen comes along, it is then Common).\r\n" +
                "- this is meant for events that are related to the player character. If an \r\n" +
                "event is related to other entities, then it naturally can happen more \r\n" +
                "frequently because its context may match many times each turn, and may end up \r\n" +
                "being shown to the player for many possibly entities. To balance these events \r\n" +
                "in line with events related to the player character, you would somehow balance \r\n" +
                "the remainder of the MTTH calculation such that the frequency of times the \r\n" +
                "player would see that event type is 1.";

            AddFixedChild(LevelSelector = new StoryEnumSelectionNode<Level>());
        }

        public float GetValue() {
            // Same shape as the gatherings rarity but with 25, 50 and 100; the default branch also
            // catches any unlisted value.
            switch (LevelSelector.GetSelectedItem()) {
                case Level.Common:
                    return 25;
                case Level.Uncommon:
                    return 50;
                default:
                    return 100;
            }
        }
    }
}

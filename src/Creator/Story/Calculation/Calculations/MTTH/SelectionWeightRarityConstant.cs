/*
 * Maps a designer-chosen rarity level to a fixed weight. The node owns one enum selector child,
 * and GetValue reads the selection on each call, so changing the selector changes the result
 * without any cached state.
 */
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations.MTTH
{
    /// <summary>
    /// A very simple calculation algorithm. It takes no context. It maps the enum chosen
    /// to a float value. 
    /// </summary>
    internal class SelectionWeightRarityConstant : StoryParentNode, IStoryCalculation
    {
        [Obfuscation(Exclude = true)]
        public enum Level { Common, Uncommon, Rare }

        /// <summary>
        /// Built in the constructor and registered as a fixed child, so it is set before GetValue
        /// can run.
        /// </summary>
        private readonly StoryEnumSelectionNode<Level> LevelSelector;

        public SelectionWeightRarityConstant() : base(null, null)
        {
            HelpInfo = "The Selection Weight Rarity constant provides an externally tuned value by \r\n" +
                       "which to manage the frequency of a trigger event, reducing the complexity of \r\n" +
                       "balancing each event individually. The levels themselves do not hold an absolute \r\n" +
                       "meaning, but are a way to define the relative rarity of the event.";
            AddFixedChild(LevelSelector = new StoryEnumSelectionNode<Level>());
        }

        /// <summary>
        /// Values, rare 1/4, uncommon 1/2, common 1
        /// </summary>
        public float GetValue()
        {
            // The weights are relative: a Common event is weighted four times a Rare one (1 /
            // 0.25) and twice an Uncommon one (1 / 0.5).
            switch (LevelSelector.GetSelectedItem())
            {
                case Level.Rare: return 0.25f;
                case Level.Uncommon: return 0.5f;
                // Common shares its branch with default, so any value outside the three levels
                // also yields 1.
                case Level.Common: default: return 1;
            }
        }
    }
}

using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
    /// <summary>
    /// All same rules apply as StoryParentNode, except that it can act as a calculation, that
    /// takes the result from whatever it has inside of it. I.e {Child = {NonCalc = {}}}
    /// </summary>
    internal abstract class StoryParentCalcNode : StoryParentNode, IStoryCalculation {
        /// <summary>
        /// Same parent rules as StoryParentNode, but the node also yields a number.
        /// </summary>
        public abstract float GetValue();

        public StoryParentCalcNode(string name = null, string helpInfo = null) : base(name, helpInfo) {
        }
    }
}

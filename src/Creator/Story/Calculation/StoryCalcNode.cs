/*
 * Base for story nodes that are themselves calculations; each subclass supplies GetValue, and the
 * constructor only forwards the name and help text.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
    internal abstract class StoryCalcNode : StoryNode, IStoryCalculation {
        public abstract float GetValue();

        public StoryCalcNode(string name = null, string helpInfo = null) : base(name, helpInfo) {
        }
    }
}

/*
 * Wraps one editor-set number as a calculation: GetValue returns that child's current value, the
 * constructor's default, min and max go straight to it, and the parameterless form names the node
 * Constant.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {
    // Only has one value, but uses children with path {Name = { Value = 5}} for clarity
    internal class ConstantValue : StoryParentNode, IStoryCalculation {
        public ConstantValue() : this("Constant") {
        }

        private StoryNumberNode Value;

        public ConstantValue(string name = "Constant", string helpInfo = null, float defaultValue = 0, float minValue = float.MinValue, float maxValue = float.MaxValue) : base(name, helpInfo) {
            AddFixedChild(Value = new StoryNumberNode("Value", helpInfo, defaultValue, minValue, maxValue));
        }

        public float GetValue() {
            return Value.GetValue();
        }
    }
}

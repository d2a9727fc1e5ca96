/*
 * Returns A / (A + B) from two child calculations, so A 3 and B 1 give 0.75. Both children default
 * to 1, which gives 0.5. When both are 0 the ratio is undefined, so the even split of 0.5 is
 * returned directly.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {

    [UseReadableName("Math - Relative Scale [A / (A + B)]")]
    internal class RelativeCalculation : StoryParentCalcNode {
        private CalculationPicker FirstValue;
        private CalculationPicker SecondValue;

        public RelativeCalculation() : this(null, null) {
        }

        public RelativeCalculation(string name = null, string helpInfo = null) : base(name, helpInfo) {
            AddFixedChild(FirstValue = new CalculationPicker("First Value (A)", defaultValue: 1));

            AddFixedChild(SecondValue = new CalculationPicker("Second Value (B)", defaultValue: 1));
        }



        public override float GetValue() {
            float first = FirstValue.GetValue();
            float second = SecondValue.GetValue();

            if (first == 0 && second == 0) {
                return 0.5f;
            }

            return first / (first + second);
        }
    }
}

/*
 * Adds the values of all dynamic children that are calculations to a fixed Base Value child, so an
 * empty list returns the base value (0 by default). Its child factory leaves out range-multiplier
 * calculations and nested SumCalculation nodes, and a null name becomes Calculation - Sum.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {

    [UseReadableName("Math - Sum")]
    internal class SumCalculation : StoryCollectionCalcNode {
        private static StoryCalculationFactory ChildFactory = new StoryCalculationFactory(true, true, false, "SumCalculation");

        private StoryNumberNode FixedValue;

        public SumCalculation() : this(null, null, 0) {
        }

        public SumCalculation(string name = null, string helpInfo = null, float baseValue = 0) : base(name, helpInfo) {
            if (name == null) {
                Name = "Calculation - Sum";
            }

            AddFixedChild(FixedValue = new StoryNumberNode("Base Value", baseValue));
        }



        // Add everything together
        public override float GetValue() {
            float value = FixedValue.GetValue();
            for (int i = 0; i < NumDynamicChildren; i++) {
                var child = GetDynamicChild(i) as IStoryCalculation;
                if (child != null) {
                    value += child.GetValue();
                }
            }

            return value;
        }
    }
}

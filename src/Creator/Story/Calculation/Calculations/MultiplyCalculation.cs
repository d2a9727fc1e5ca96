/*
 * Multiplies together the values of all dynamic children that are calculations, starting from 1,
 * so an empty list yields 1 and any zero child yields 0. Its child factory offers every kind of
 * calculation except another MultiplyCalculation, and it replaces the factory set by the base.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {
    
    [UseReadableName("Math - Multiply")]
    internal class MultiplyCalculation : StoryCollectionCalcNode {
        private static StoryCalculationFactory ChildFactory = new StoryCalculationFactory(true, true, true, "MultiplyCalculation");

        public MultiplyCalculation() : this(null, null) {
        }

        public MultiplyCalculation(string name = null, string helpInfo = null) : base(name, helpInfo) {
            Serialization.DynamicChildFactory = ChildFactory;
        }

        // Multiply everythig together
        public override float GetValue() {
            float value = 1;
            for (int i = 0; i < NumDynamicChildren; i++) {
                var child = GetDynamicChild(i) as IStoryCalculation;
                if (child != null) {
                    value *= child.GetValue();
                }
            }

            return value;
        }
    }
}

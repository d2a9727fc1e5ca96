/*
 * Evaluates two child calculations, compares them with the operator picked in the editor, and
 * returns one of two editor-set numbers depending on the outcome. The constructor registers the
 * four fixed children, and GetValue reads all of them on every call. With the default numbers (If
 * True 1, If False 0), the node acts as a 0/1 test.
 */
using System;
using System.Reflection;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {
    [UseReadableName("Math - Comparison")]
    internal class ComparisonCalculation : StoryParentCalcNode {
        [Obfuscation(Exclude = true)]
        private enum ComparisonType {
            AreEqual,
            AreNotEqual,
            IsGreaterThan,
            IsGreaterThanOrEqualTo,
            IsLesserThan,
            IsLesserThanOrEqualTo
        }

        private CalculationPicker FirstCalculation;
        private CalculationPicker SecondCalculation;
        private StoryEnumSelectionNode<ComparisonType> ComparisonSelector;
        private StoryNumberPairNode ReturnedValues;

        public override float GetValue() {
            float first = FirstCalculation.GetValue();
            float second = SecondCalculation.GetValue();


            // Stays false if the selector yields a value that no case matches, so such a value
            // returns If False.
            bool show = false;
            switch (ComparisonSelector.GetSelectedItem()) {
                case ComparisonType.AreEqual:
                    // This is exact float equality, so values that differ only in their last bits
                    // count as not equal.
                    show = first == second;
                    break;
                case ComparisonType.AreNotEqual:
                    show = first != second;
                    break;
                case ComparisonType.IsGreaterThan:
                    show = first > second;
                    break;
                case ComparisonType.IsGreaterThanOrEqualTo:
                    show = first >= second;
                    break;
                case ComparisonType.IsLesserThan:
                    show = first < second;
                    break;
                case ComparisonType.IsLesserThanOrEqualTo:
                    show = first <= second;
                    break;
            }

            // Example: first 3, second 5 and IsLesserThan give true, so X (If True, default 1) is
            // returned; with IsGreaterThan the result is Y (If False, default 0).
            if (show) {
                return ReturnedValues.GetValueX();
            } else {
                return ReturnedValues.GetValueY();
            }
        }

        public ComparisonCalculation() : base() {
            AddFixedChild(FirstCalculation = new CalculationPicker("FirstValue"));

            AddFixedChild(SecondCalculation = new CalculationPicker("SecondValue"));

            AddFixedChild(ComparisonSelector = new StoryEnumSelectionNode<ComparisonType>());

            // The arguments are the label, the X and Y captions, then the default, min and max for
            // X and again for Y, so If True defaults to 1 and If False to 0, both unbounded.
            AddFixedChild(ReturnedValues = new StoryNumberPairNode("Value", "If True", "If False", 1,
                float.MinValue, float.MaxValue, 0, float.MinValue, float.MaxValue));
        }
    }
}

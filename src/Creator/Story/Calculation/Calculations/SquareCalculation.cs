/*
 * Squares whatever its inherited picker produces, so -3 and 3 both give 9.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {
    [UseReadableName("Math - Square")]
    internal class SquareCalculation : CalculationPicker {
        public SquareCalculation() {
            Name = "Calculation - Square";
        }

        public override float GetValue() {
            var value = base.GetValue();

            return value * value;
        }
    }
}

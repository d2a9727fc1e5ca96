
/*
 * Returns the reciprocal of whatever calculation is picked as the Divisor child; for example, a
 * divisor of 4 gives 0.25.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations
{
    [UseReadableName("Math - One Over X")]
    internal class OneOverCalculation : StoryParentCalcNode
    {
        private CalculationPicker Divisor;

        public OneOverCalculation() : this(null, null) { }

        public OneOverCalculation( string name = null, string helpInfo = null)
            :base(name, helpInfo)
        {
            AddFixedChild(Divisor = new CalculationPicker("Divisor", null, null));
        }

        public override float GetValue()
        {
            var value = Divisor.GetValue();
            // A zero divisor returns 0 rather than dividing, because float division by zero would
            // give infinity.
            if (value == 0) return 0;
            return 1 / value;
        }
    }
}

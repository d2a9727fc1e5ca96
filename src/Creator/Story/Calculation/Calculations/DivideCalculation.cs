/*
 * Divides one child calculation by another, returning 0 instead of infinity or NaN when the
 * divisor is 0 (6 / 0 gives 0). Only the parameterless constructor creates the two children, and
 * the Divisor starts at 1, so a fresh node returns the dividend.
 */
using System;
using log4net;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {

    [UseReadableName("Math - Divide")]
    internal class DivideCalculation : StoryParentCalcNode {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DivideCalculation));

        private CalculationPicker Dividend;
        private CalculationPicker Divisor;


        public DivideCalculation() : this(null, null) {
            AddFixedChild(Dividend = new CalculationPicker("Dividend"));

            AddFixedChild(Divisor = new CalculationPicker("Divisor", defaultValue:1));
        }

        public DivideCalculation(string name = null, string helpInfo = null) : base(name, helpInfo) {
        }

        public override float GetValue() {
            float first = Dividend.GetValue();
            float second = Divisor.GetValue();
            if (second == 0) {
                return 0;
            } else {
                return first / second;
            }
        }
    }
}

/*
 * Wraps one child calculation node and returns the absolute value of the child's result for the
 * same context, so -0.4 becomes 0.4.
 */
using System;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree
{
    class Abs : CalculationNode
    {
        public Abs( ICalculationNode baseCalculation ) : base( baseCalculation )
        {
        }

        public override float GetValue( System.Collections.Generic.Dictionary<string, object> context )
        {
            return Math.Abs( BaseCalculation.GetValue( context ) );
        }
    }
}

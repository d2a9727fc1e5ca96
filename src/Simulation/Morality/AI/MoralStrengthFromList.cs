/*
 * Reads an optional collection of moral outcomes from the context under the configured key and
 * scores it with MoralStrength's normalization.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class MoralStrengthFromList : CalculationNode
    {
        private readonly string MoralActListKey;

        public MoralStrengthFromList(string moralActListKey) : base("Moral strength from " + moralActListKey + " (normalized)")
        {
            this.MoralActListKey = moralActListKey;
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            object value;
            // A missing key or a null entry scores 0 instead of throwing. A non-list enumerable is
            // turned into a list first.
            if ( context.TryGetValue( this.MoralActListKey, out value ) && value != null )
            {
                var outcomes = value as IList<MoralActOutcome> ?? ( (IEnumerable<MoralActOutcome>)value ).ToList();
                return MoralStrength.GetValue( outcomes );
            }
            return 0;
        }
    }
}

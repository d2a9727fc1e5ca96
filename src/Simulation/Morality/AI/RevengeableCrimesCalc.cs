/*
 * Sums the strength of every crime that the morality domain says the character under the
 * configured key can take revenge for. The key defaults to "Actor", and the total is scaled by
 * 0.25 to match the other crime nodes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class RevengeableCrimesCalc : CalculationNode
    {
        private readonly string CharMKey;
        private readonly MoralityDom MoralityDom;

        public RevengeableCrimesCalc( Game game, string charMKey = "Actor" )
            : base( game,
                    "Strength of crimes that " + charMKey + " can take revenge for (normalized)" )
        {
            this.CharMKey = charMKey;
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
        }
        
        public override float GetValue( Dictionary<string, object> context )
        {
            var doer = context.GetCharacter( this.CharMKey );
            // The sum is kept as a whole number, so strengths 1, 3 and 4 give 8 and a result of
            // 2.0.
            var strength = 0;
            // The using block disposes the returned crime list after summing.
            using ( var revengeCrimes = this.MoralityDom.GetCrimesThatCanBeRevengedBy( doer ) )
                for ( int i = 0; i < revengeCrimes.Count; i++ )
                    strength += revengeCrimes[i].Strength;
            return strength * 0.25f;
        }
    }
}

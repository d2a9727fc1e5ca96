/*
 * Sums the strength of every crime the morality domain says the character under the configured
 * context key is accountable for. It then scales the total by a quarter so the calculation tree
 * gets a normalized value.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class AccountableCrimesCalc : CalculationNode
    {
        private MoralityDom MoralityDom;
        private string CriminalMKey;
        
        public AccountableCrimesCalc( Game game, string criminalMKey = "Actor" ) : base( game, "Strength of crimes for which " + criminalMKey + " is accountable (normalized)" )
        {
            this.CriminalMKey = criminalMKey;
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            var criminal = context.GetCharacter( this.CriminalMKey );
            // Strengths are summed as whole numbers before scaling, so crimes of strength 3 and 5
            // give 8, which is returned as 2.0.
            var strength = 0;
            // The using block disposes the returned crime list once the sum is taken.
            using ( var accountableCrimes = this.MoralityDom.GetCrimesAccountableFor( criminal ) )
                for ( int i = 0; i < accountableCrimes.Count; i++ )
                    strength += accountableCrimes[i].Strength;
            return strength * 0.25f;
        }
    }
}

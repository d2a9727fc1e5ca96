/*
 * Scores the moral outcomes of a decision choice using MoralStrength's normalization. The context
 * must carry these outcomes under "MoralActOutcomesFromChoice". Without an actor key every outcome
 * counts; with one, only outcomes whose Actor is that exact character are scored.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class MoralStrengthFromChoice : CalculationNode
    {
        protected readonly string ActorMKey;

        public MoralStrengthFromChoice( string actorMKey = null ) : base( "Moral strength from taking decision choice " + ( actorMKey==null ? "" : "by " + actorMKey + "  (normalized)" ) )
        {
            this.ActorMKey = actorMKey;
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            // A list is used as it is, and any other enumerable is copied into a list so it can be
            // indexed and counted.
            var outcomes = context["MoralActOutcomesFromChoice"] as IList<MoralActOutcome> ?? ( (IEnumerable<MoralActOutcome>)context[ "MoralActOutcomesFromChoice" ] ).ToList();

            if ( this.ActorMKey == null )
                return MoralStrength.GetValue( outcomes );
            
            var actor = context.GetCharacter( this.ActorMKey );
            // Matching outcomes go into a pooled list sized to the full outcome count, so it never
            // has to grow. The using block releases it after scoring.
            using ( var relevantOutcomes = PooledList<MoralActOutcome>.Get( outcomes.Count ) )
            {
                for ( int i = 0; i < outcomes.Count; i++ )
                    if ( outcomes[i].Actor == actor )
                        relevantOutcomes.Add( outcomes[i] );
                return MoralStrength.GetValue( relevantOutcomes );
            }
        }
    }
}

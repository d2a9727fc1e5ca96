/*
 * Applies the same Honorable/RuleBreaker rescaling as AdjMoralStrength to the strength of outcomes
 * produced by a decision choice. The actor is read from the context key the node was built with,
 * and an unadjusted MoralStrengthFromChoice is attached as a child node.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class AdjMoralStrengthFromChoice : MoralStrengthFromChoice
    {
        public AdjMoralStrengthFromChoice( string actorMKey ) : base( actorMKey )
        {
            this.AddChildNode( new MoralStrengthFromChoice( actorMKey ) );
        }

        public override LazyText GetName( Dictionary<string, object> context )
        {
            return LazyText.Get( base.GetName( context ), " (adjusted for RuleBreaker/Honorable)" );
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            return AdjMoralStrength.AdjustOpinion( context.GetCharacter( this.ActorMKey ), base.GetValue( context ) );
        }
    }
}

/*
 * Rescales the strength of a moral-outcome list stored in the context by the Honorable/RuleBreaker
 * factor of the character under the actor key. The unadjusted list node is attached as a child.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class AdjMoralStrengthFromList : MoralStrengthFromList
    {
        /// <summary>
        /// The base class only takes the list key, so the actor key is kept here for both the
        /// display name and the adjustment.
        /// </summary>
        private readonly string ActorMKey;

        public AdjMoralStrengthFromList( string actorMKey, string moralActListKey ) : base( moralActListKey )
        {
            this.ActorMKey = actorMKey;
            this.AddChildNode( new MoralStrengthFromList( moralActListKey ) );
        }

        public override LazyText GetName( Dictionary<string, object> context )
        {
            return LazyText.Get( base.GetName( context ), " (adjusted for " + this.ActorMKey + " being RuleBreaker/Honorable)" );
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            return AdjMoralStrength.AdjustOpinion( context.GetCharacter( this.ActorMKey ), base.GetValue( context ) );
        }
    }
}

/*
 * Takes the base moral strength and rescales it by the actor's temperament. Honorable characters
 * weigh outcomes at 125 percent, RuleBreaker characters at 80 percent, and everyone else is left
 * unchanged. Both constructors mirror the base ones and also attach an unadjusted MoralStrength as
 * a child node. The static AdjustOpinion is shared by the choice-based and list-based adjusted
 * nodes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.AI
{
	internal class AdjMoralStrength : MoralStrength
    {
        public AdjMoralStrength(Game game, IMoralActFactory moralActFactory, string actorMKey, string targetCharMKey )
            : base( game, moralActFactory, actorMKey, targetCharMKey )
        {
            // The child node is built with the same factory and keys, so it holds the unadjusted
            // counterpart of this node's value.
            this.AddChildNode( new MoralStrength( game, moralActFactory, actorMKey, targetCharMKey ) );
        }

        public AdjMoralStrength(Game game, string moralActKey, string actorMKey, string targetCharMKey )
            : base( game, moralActKey, actorMKey, targetCharMKey )
        {
            this.AddChildNode( new MoralStrength( game, moralActKey, actorMKey, targetCharMKey ) );
        }

        public override LazyText GetName( Dictionary<string, object> context )
        {
            return LazyText.Get( base.GetName( context ), " (Adjusted for RuleBreaker/Honorable)" );
        }
        
        public override float GetValue( Dictionary<string, object> context )
        {
            return AdjustOpinion( context.GetCharacter( this.ActorMKey ), base.GetValue( context ) );
        }
        
        /// <summary>
        /// Honorable is checked first, so a character with both traits gets the 1.25 factor. For
        /// example, an opinion of -2 becomes -2.5 for an Honorable character and -1.6 for a
        /// RuleBreaker.
        /// </summary>
        public static float AdjustOpinion( Character character, float opinion )
        {
            var traits = character.Get<EntityTraits>();
            if ( traits.Is<Honorable>() )
                return opinion * 1.25f; // greater pentalty if you break the rules as someone who refuses to do so (and wise because we have an exponential scale)
            if ( traits.Is<RuleBreaker>() )
                return opinion * 0.8f; // lesser penalty since someone shouldnt really care
            return opinion;
        }
    }
}

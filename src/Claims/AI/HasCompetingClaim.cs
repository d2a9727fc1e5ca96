/*
 * Calculation node that returns 1 when the claimant's claims compete with the actor for the
 * actor's domain, and 0 otherwise. Both characters are read from the context by the keys given to
 * the constructor. The competition test itself is done by ClaimsDom.AreClaimCompetitors.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Claims.AI
{
    class HasCompetingClaim : CalculationNode
    {        
        private ClaimsDom Claims;
        private readonly string ActorMKey;
        private readonly string ClaimantMKey;

        /// <summary>
        /// Both keys are asserted to be non-null, and both are built into the node's description.
        /// </summary>
        public HasCompetingClaim(Game game, string actorMKey, string claimantMKey)
            : base(claimantMKey + " has any claim that competes with " + actorMKey + " for their domain (0=false, 1=true)")
        {
            Error.Assert(actorMKey != null);
            Error.Assert(claimantMKey != null);            
            this.Claims = game.Domains.Get<ClaimsDom>();
            this.ActorMKey = actorMKey;
            this.ClaimantMKey = claimantMKey;
        }
    
        public override float GetValue(Dictionary<string, object> context)
        {
            // The actor is passed first and the claimant second. Swapping the keys asks the
            // question the other way round.
            if (!this.Claims.AreClaimCompetitors(context.GetCharacter(this.ActorMKey), context.GetCharacter(this.ClaimantMKey)))
            {
                return 0.0f;           
            }

            return 1.0f;
        }
    }
}

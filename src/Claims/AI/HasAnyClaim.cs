/*
 * Calculation node that returns 1 when the character under the given context key holds at least
 * one claim, and 0 otherwise. Both a missing CharacterClaims component and an empty claim list
 * give 0.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Claims.AI
{
    class HasAnyClaim : CalculationNode
    {        
        private ClaimsDom Claims;
        private readonly string ClaimantMKey;

        /// <summary>
        /// The description passed to the base class is built from the key, so it names the context
        /// entry being tested.
        /// </summary>
        public HasAnyClaim(Game game, string claimantMKey)
            : base(claimantMKey + " has any claim (0=false, 1=true)")
        {
            Error.Assert(claimantMKey != null);            
            this.Claims = game.Domains.Get<ClaimsDom>();
            this.ClaimantMKey = claimantMKey;
        }
    
        public override float GetValue(Dictionary<string, object> context)
        {
            // The key must be present in the context. A character without a claims component is
            // handled by the null check below.
            CharacterClaims claims = context.GetCharacter(this.ClaimantMKey).Get<CharacterClaims>();
            if (claims == null)
            {
                 return 0.0f;           
            }

            // Any() is enough here, because only whether a claim exists matters, not how many.
            if (!claims.AllClaimList.Any())
            {
                return 0.0f;
            }

            return 1.0f;
        }
    }
}

using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
    /// <summary>
    /// Consider "the player has confiscated everyone's nearby claims" if the actor is a member of the player house.
    /// </summary>
    class ConsiderDemandingAllClaimsRulingMember : SelectorNode
    {
        /// <summary>
        /// A selector with utility 1: for actors outside the player house the inverted check
        /// succeeds; otherwise it falls through to ConsiderDemandingAllClaims.
        /// </summary>
        public ConsiderDemandingAllClaimsRulingMember(Game game) : base(game)
        {
            Utility = new ConstantValue(1);

            AddChildNode(new InverterDecorator(game, new CheckNode(game, "Is Member of Player House", c => c.GetHouse("Actor").IsPlayerHouse())));
            AddChildNode(new ConsiderDemandingAllClaims(game));
        }
    }
}

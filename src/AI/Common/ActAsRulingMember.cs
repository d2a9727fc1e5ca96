/*
 * Member node for ruling-house characters. It looks up the roles domain when constructed and
 * otherwise reuses ActAsMember's context setup.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Emotion.AI;

namespace Telmetra.StarDynasties.Engine.AI.Common
{
    class ActAsRulingMember : ActAsMember
    {
        private RolesDom RolesDom;

        public ActAsRulingMember( Game game ) : base( game )
        {
            RolesDom = Game.Domains.Get<RolesDom>();
        }
    }
}

/*
 * Builds the Leader's top-level utility node from five child nodes, added in a fixed order:
 * survival, stability, build, aggression and personal. Survival and stability use constant
 * utilities of 1.0 and 0.9. Build and aggression map a sigmoid into [0.1, 0.8], and personal rises
 * as the actor's happiness falls. ModifyContext adds the actor's archon and spouse under the keys
 * "Archon" and "Spouse" before the children are evaluated.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Emotion.AI;

namespace Telmetra.StarDynasties.Engine.AI.Common
{
    class ActAsLeader : UtilitySequenceNode, IContextModifier
    {
        private PersonalDom Personal;

        public ActAsLeader( Game game ) : base( game )
        {
            Personal = Game.Domains.Get<PersonalDom>();

            AddChildNode( new LeaderSurvival( game ) );
            AddChildNode( new LeaderStability( game ) );
            AddChildNode( new LeaderBuild( game ) );
            AddChildNode( new LeaderAggression( game ) );
            AddChildNode( new LeaderPersonal( game ) );
        }

        public void ModifyContext( Dictionary<string, object> context )
        {
            // Requires a Character under "Actor". The "as" cast yields null for any other value.
            var actor = context["Actor"] as Character;
            context["Archon"] = actor.GetCurrentArchon();
            context["Spouse"] = Personal.GetSpouse( actor );
        }
    }

    class LeaderSurvival : UtilitySequenceNode
    {
        public LeaderSurvival( Game game ) : base( game, new ConstantValue( 1.0f ) )
        {
        }
    }

    class LeaderStability : UtilitySequenceNode
    {
        public LeaderStability( Game game ) : base( game, new ConstantValue( 0.9f ) )
        {
        }
    }

    class LeaderBuild : UtilitySequenceNode
    {
        public SigmoidOfSum Sigmoid { get; private set; }

        public LeaderBuild( Game game ) : base( game )
        {
            Sigmoid = new SigmoidOfSum();

            // Maps a sigmoid output in [0,1] linearly onto [0.1, 0.8]. A sigmoid of 0.5 gives 0.1
            // + 0.5*0.7 = 0.45.
            this.Utility = new LinearMap( Sigmoid, 0.0f, 1.0f, 0.1f, 0.8f );
        }
    }

    class LeaderAggression : UtilitySequenceNode
    {
        public SigmoidOfSum Sigmoid { get; private set; }

        /// <summary>
        /// The constant 0.5 passed to the base is replaced by the LinearMap assigned below, so it
        /// never takes effect after construction.
        /// </summary>
        public LeaderAggression( Game game ) : base( game, new ConstantValue( 0.5f ) )
        {
            Sigmoid = new SigmoidOfSum();

            this.Utility = new LinearMap( Sigmoid, 0.0f, 1.0f, 0.1f, 0.8f );
        }
    }

    class LeaderPersonal : UtilitySequenceNode
    {
        public LeaderPersonal( Game game ) : base( game )
        {
            // Utility is individual's happiness scaled from [-1,1] to [0.7,0]
            this.Utility = new LinearMap( new CharacterHappinessCalc( game, "Actor" ), -1.0f, 1.0f, 0.7f, 0.0f );
        }
    }
}

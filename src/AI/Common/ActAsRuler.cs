/*
 * Builds the Ruler's top-level utility node from the same five child kinds as the Leader, added in
 * the same order. Survival and stability use constants of 1.0 and 0.9. Build and aggression map a
 * sigmoid into [0.1, 0.8], and personal scales inverse happiness into [0, 0.7]. ModifyContext
 * differs from the Leader version by storing the actor's current leader under "Leader" instead of
 * an archon, alongside "Spouse".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Emotion.AI;

namespace Telmetra.StarDynasties.Engine.AI.Common
{
    class ActAsRuler : UtilitySequenceNode, IContextModifier
    {
        private PersonalDom Personal;

        public ActAsRuler( Game game ) : base( game )
        {
            Personal = Game.Domains.Get<PersonalDom>();

            AddChildNode( new RulerSurvival( game ) );
            AddChildNode( new RulerStability( game ) );
            AddChildNode( new RulerBuild( game ) );
            AddChildNode( new RulerAggression( game ) );
            AddChildNode( new RulerPersonal( game ) );
        }

        public void ModifyContext( Dictionary<string, object> context )
        {
            // Requires a Character under "Actor". The "as" cast yields null for any other value.
            var actor = context["Actor"] as Character;
            context["Leader"] = actor.GetCurrentLeader();
            context["Spouse"] = Personal.GetSpouse( actor );
        }
    }

    class RulerSurvival : UtilitySequenceNode
    {
        public RulerSurvival( Game game ) : base( game, new ConstantValue( 1.0f ) )
        {
        }
    }

    class RulerStability : UtilitySequenceNode
    {
        public RulerStability( Game game ) : base( game, new ConstantValue( 0.9f ) )
        {
        }
    }

    class RulerBuild : UtilitySequenceNode
    {
        public SigmoidOfSum Sigmoid { get; private set; }

        /// <summary>
        /// The constant 0.5 given to the base is overwritten by the LinearMap below. Unlike
        /// LeaderBuild, this node passes one at all.
        /// </summary>
        public RulerBuild( Game game ) : base( game, new ConstantValue( 0.5f ) )
        {
            Sigmoid = new SigmoidOfSum();

            // A sigmoid output of 1.0 reaches the top of the range at 0.8, and 0.0 gives 0.1.
            this.Utility = new LinearMap( Sigmoid, 0.0f, 1.0f, 0.1f, 0.8f );
        }
    }

    class RulerAggression : UtilitySequenceNode
    {
        public SigmoidOfSum Sigmoid { get; private set; }

        /// <summary>
        /// As in RulerBuild, the base constant is replaced by the LinearMap assigned next.
        /// </summary>
        public RulerAggression( Game game ) : base( game, new ConstantValue( 0.5f ) )
        {
            Sigmoid = new SigmoidOfSum();

            this.Utility = new LinearMap( Sigmoid, 0.0f, 1.0f, 0.1f, 0.8f );
        }
    }

    class RulerPersonal : UtilitySequenceNode
    {
        public RulerPersonal( Game game ) : base( game )
        {
            // Utility is individual's happiness scaled from [-1,1] to [0.7,0]
            this.Utility = new LinearMap( new CharacterHappinessCalc( game, "Actor" ), -1.0f, 1.0f, 0.7f, 0.0f );
        }
    }
}

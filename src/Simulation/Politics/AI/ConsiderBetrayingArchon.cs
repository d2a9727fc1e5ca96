/*
 * Scores how strongly a leader (Actor) wants to rebel against their master (Archon), and wraps the
 * resulting rebellion action in a probability node. StartALeaderRebellion builds one Sum of
 * weighted factors in its constructor. The AI tree uses that Sum as Utility only when the actor's
 * faction is a vassal faction. GetLikelihoodHeuristic reuses the same Sum outside the tree by
 * filling the Actor and Archon slots itself.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI
{
    /// <summary>
    /// Probability node built over one rebellion action node, and both share the same game
    /// instance.
    /// </summary>
    internal class ConsiderBetrayingArchon : ProbabilityNode
    {
        public ConsiderBetrayingArchon ( Game game )
            : base( game, new StartALeaderRebellion( game ) )
        {
        }

        /// <summary>
        /// Action node that starts a LeaderRebellionAction for the context's Actor. The Archon is
        /// not passed to the action; only the scoring factors read it.
        /// </summary>
        public class StartALeaderRebellion : ActionIfPossibleNode
        {
            /// <summary>
            /// Additive score built once per instance. Between them the factors read both the
            /// "Actor" and "Archon" keys, so both must be in the context whenever it is evaluated.
            /// </summary>
            private readonly ICalculationNode SumOfFactors;

            /// <summary>
            /// Fetched once here: CoreDom supplies the master lookup for GetLikelihoodHeuristic,
            /// and PoliticsDom supplies the rebellion crime used by the moral-strength factor.
            /// </summary>
            private readonly CoreDom CoreDom;
            private readonly PoliticsDom PoliticsDom;

            public StartALeaderRebellion ( Game game )
                : base( game, c => new LeaderRebellionAction( game, c.GetCharacter( "Actor" ) ) )
            {
                this.CoreDom = this.Game.Domains.Get<CoreDom>();
                this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();

                // The Sum starts from a constant 0.5 and adds each mapped term. The
                // DirectVassalPenalty value is multiplied by -1, so a larger penalty lowers the
                // total instead of raising it.
                this.SumOfFactors = new Sum(
                    new ConstantValue( 0.5f ),
                    //These range = technically opposites of each other
                    new ThreePointMap( new FactorPoliticalComfortHeuristic( this.Game, new AdjMoralStrength( game, this.PoliticsDom.LeaderRebellion.LeaderRebellionCrime, "Actor", "Archon" ), "Actor", "Archon", -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f ), -3f, -1.5f, 0f, 1f, 0.5f, 0f ),
                    new LinearMap( new RubberbandCalc( this.Game, "Actor" ), 0f, 1f, 0f, 0.5f ),
                    new FivePointMapClamp( new AdjApprovalTo( game, "Actor", "Archon" ), -1f, -0.75f, -0.25f, 0.75f, 1f, -3f, -1f, 0f, 2f, 4f ),
                    new FivePointMapClamp( new ApprovalTo( game, "Archon", "Actor" ), -1f, -0.5f, 0f, 0.5f, 1f, -0.75f, -0.25f, 0f, 0.25f, 0.75f ),
                    new LinearMap( new AdjKinshipFactor( game, "Actor", "Archon" ), 0f, 0.85f, 0f, 0.25f ),
                    new LinearMap( new FactorPoliticalComfortHeuristic( this.Game, new AdjChargedAgainst( game, "Actor", "Archon" ) ), -2f, 0f, -1f, 0f ),
                    new ThreePointMapClamp( new PoliticalApprovalHeuristic( this.Game, "Actor", "Archon" ), -0.25f, 0f, 0.25f, -0.5f, 0f, 0.5f ),
                    new Multiply( -1f, new DirectVassalPenalty( game, "Actor" ) ),
                    new LinearMap( new HasTrait<Fickle>( game, "Actor" ), -1f, 1f, 0.3f, -0.3f ),
                    new ThreePointMap( new HasTrait<Proud>( game, "Actor" ), -1f, 0f, 1f, 0.15f, 0f, -0.3f ),
                    new ThreePointMap( new HasTrait<Greedy>( game, "Actor" ), -1f, 0f, 1f, 0.15f, 0f, -0.3f ),
                    new ThreePointMap( new HasTrait<Cowardly>( game, "Actor" ), -1f, 0f, 1f, -0.15f, 0f, 0.3f ),
                    new ThreePointMapClamp( new YearsSinceBecameMaster( "Actor", "Archon" ), 0f, 0.5f, 2f, 2f, 1f, 0f )
                    );

                // The Sum becomes utility only under the vassal-faction condition.
                // MostlyDeterministic wraps the same Sum instance that GetLikelihoodHeuristic
                // evaluates directly.
                this.Utility = new IfThenElse( c => c.GetFaction( "Actor" ).IsVassalFaction(), new MostlyDeterministic( this.SumOfFactors ) );
            }

            /// <summary>
            /// Returns this leader's rebellion score against their current master, normalised to
            /// 0..1, without going through the AI tree.
            /// </summary>
            public float GetLikelihoodHeuristic ( Character actor )
            {
                // Only a non-null leader that has a master can be scored; each failed precondition
                // throws instead of returning a default.
                if ( actor == null )
                    throw new ArgumentNullException( "actor" );
                if ( !actor.IsLeader() )
                    throw new ArgumentException( "actor is not a leader" );

                // The Archon comes from the master traversal, not from the caller.
                Character archon = this.CoreDom.Traversal.GetMaster( actor );

                if ( archon == null )
                    throw new InvalidOperationException( "actor does not have a master" );

                // The pooled context is disposed when the using block ends, even if GetValue
                // throws.
                using ( PooledDictionary<string, object> d = PooledDictionary<string, object>.Get() )
                {
                    d["Actor"] = actor;
                    d["Archon"] = archon;

                    // Clamps the raw sum to 0..1.5, then divides by 1.5: a sum of 0.9 gives 0.6, a
                    // sum of 2 gives 1, and any negative sum gives 0.
                    return Math.Max( 0f, Math.Min( 1.5f, this.SumOfFactors.GetValue( d ) ) ) / 1.5f;
                }
            }
        }
    }
}

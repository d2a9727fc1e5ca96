/*
 * AI branch that lets a house head take back child permits when the house is crowded. A
 * probability node wraps ReduceChildPermits. That node goes through eligible house members and
 * scores a revoke action for each of them, with a low-scoring success option as the fallback. The
 * lower the house comfort, and the more recently permits were granted, the more the chance
 * changes.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    // Is actor's house too large
    class ShrinkLargeHouse : ProbabilityNode
    {
        public ShrinkLargeHouse(Game game)
            : base (game, new ReduceChildPermits(game))
        {
        }

        /// <summary>
        /// Runs one revoke attempt per member returned by GetElements, and stores each member in
        /// the context under "HouseMember".
        /// </summary>
        internal class ReduceChildPermits : ForEachUtilitySelectorNode<Character>
        {
            /// <summary>
            /// These domains are cached in the constructor because GetElements uses them on every
            /// evaluation.
            /// </summary>
            private PersonalDom PersonalDom;
            private ChildrenDom ChildrenDom;

            public ReduceChildPermits(Game game)
                : base (game, "HouseMember", new RevokePermitFromMember(game), ExecutionState.Success)                    
            {
                this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
                this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();

                // Comfort maps -1 to 2, -0.5 to 8 and 1 to 128. Neutral (0) therefore gives 8 +
                // 0.5/1.5 × 120 = 48. A permit granted 0 years ago gives 10, and one granted 2 or
                // more years ago gives 1.
                this.Utility = new Heuristics.ProbFromMTTH(1,
                    new ThreePointMapClamp(new HousePopulationComfort(this.Game), -1.0f, -0.5f, 1.0f, 2.0f, 8.0f, 128.0f),
                    new ThreePointMapClamp(new HasTrait<Honorable>(this.Game, "Actor"), -1.0f, 0.0f, 1.0f, 0.8f, 1.0f, 1.25f),
                    new ThreePointMapClamp(new HasTrait<Kind>(this.Game, "Actor"), -1.0f, 0.0f, 1.0f, 0.8f, 1.0f, 1.25f),
                    new ThreePointMapClamp(new HasTrait<Tribal>(this.Game, "Actor"), -1.0f, 0.0f, 1.0f, 0.8f, 1.0f, 1.25f),
                    new LinearMapClamp(new Heuristics.YearsSinceLastAction((c) => { return new PermitNextChildAction(this.Game, c.GetCharacter("Actor"), c.GetCharacter("HouseMember")); }, true), 0.0f, 2.0f, 10.0f, 1.0f)
                 );
                                
                // This fixed 0.1 option competes with the member revokes, so a revoke is only
                // chosen when its utility beats 0.1.
                this.AddChildNode(new SuccessNode(this.Game, "Attempted all Permission Revokes", new ConstantValue(0.1f)));
            }

            /// <summary>
            /// A member is eligible only if they are not the actor, are alive, are not the actor's
            /// spouse, have more than zero marriage fertility years left and currently hold a
            /// permit. If there are no eligible members, the result is an empty sequence.
            /// </summary>
            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                Character actor = (Character)context["Actor"];
                return actor.House.LivingMemberList.Where(m => (m != actor) && m.IsAlive() && (m != this.PersonalDom.GetSpouse(actor)) && this.ChildrenDom.CalcMarriageFertilityYears(m) > 0 && this.ChildrenDom.IsPermittedToHaveNextChild(m));
            }

            internal class RevokePermitFromMember : ActionNode
            {
                public RevokePermitFromMember(Game game)
                    : base(game, c => new RevokeNextChildPermitAction(game, c.GetCharacter("Actor"), c.GetCharacter("HouseMember")))
                {
                    // Approval of -1 gives 2, 0 gives 1 and +1 gives 0.1. Kinship of 0 gives 1 and
                    // 1 gives 0.1. For example, a disliked distant member scores (2 × 1)² = 4,
                    // while a close, liked member scores (0.1 × 0.1)² = 0.0001. Squaring makes
                    // these gaps wider.
                    this.Utility = new Square(new Multiply(
                            new ThreePointMapClamp(new AdjApprovalTo(this.Game, "Actor", "HouseMember"), -1.0f, 0.0f, 1.0f, 2.0f, 1.0f, 0.1f),
                            new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "HouseMember", false), 0f, 1.0f, 1.0f, 0.1f)
                        ));
                }
            }
        }
    }
}

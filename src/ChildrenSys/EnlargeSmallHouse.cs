/*
 * An AI decision tree in which a character may grant a house member permission to have another
 * child, so the house can grow. The probability node wraps a per-member utility selector: it puts
 * each eligible living house member into the "HouseMember" context slot and scores the
 * permit-granting child for them, alongside a success node with near-zero utility. The outer
 * chance comes from a mean-time-to-happen heuristic built from house population comfort, two actor
 * traits and the time since the actor last revoked such a permit.
 */
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core.AI;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    internal class EnlargeSmallHouse : ProbabilityNode
    {
        public EnlargeSmallHouse(Game game) : base(game, new IncreaseHouseSize(game))
        {
        }

        internal class IncreaseHouseSize : ForEachUtilitySelectorNode<Character>
        {
            /// <summary>
            /// The domains are looked up once in the constructor; GetElements reads the personal
            /// and children domains for every candidate.
            /// </summary>
            private PersonalDom PersonalDom;

            private ChildrenDom ChildrenDom;

            private KinshipDom KinshipDom;

            private RolesDom RolesDom;

            public IncreaseHouseSize(Game game) : base(
                game, "HouseMember", new GrantPermitToMember(game))
            {
                PersonalDom = Game.Domains.Get<PersonalDom>();
                ChildrenDom = Game.Domains.Get<ChildrenDom>();
                KinshipDom = Game.Domains.Get<KinshipDom>();
                RolesDom = Game.Domains.Get<RolesDom>();
                // The comfort term is (2·(1−comfort))^4, so comfort 0.5 gives 1 and comfort 0
                // gives 16. Each trait input maps −1, 0 and 1 to 0.8, 1 and 1.25. Years since the
                // last revoke map 0..2 linearly onto 10..1, so a revoke just now gives 10 and two
                // or more years give 1.
                Utility = new Heuristics.ProbFromMTTH(1.0f, 101.0f, new Power(
                        new Multiply(2.0f, new OneMinusX(new HousePopulationComfort(game))),
                        new ConstantValue(4.0f)),
                    new ThreePointMapClamp(new HasTrait<Engine.Simulation.Traits.Core.Honorable>(Game, "Actor"), -1.0f,
                        0.0f,
                        1.0f, 0.8f, 1.0f, 1.25f),
                    new ThreePointMapClamp(new HasTrait<Individualistic>(Game, "Actor"), -1.0f, 0.0f, 1.0f, 0.8f, 1.0f,
                        1.25f),
                    new LinearMapClamp(
                        new Heuristics.YearsSinceLastAction(c =>
                            new RevokeNextChildPermitAction(game, c.GetCharacter("Actor"), c.GetCharacter("HouseMember")), true),
                        0.0f,
                        2.0f, 10.0f, 1.0f)
                        );
                // Adds a constant 0.0001-utility success child next to the per-member choices.
                AddChildNode(new SuccessNode(Game, "No way to enlarge house size", new ConstantValue(0.0001f)));
            }

            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                Character actor = (Character)context["Actor"];
                // A member is kept only if they are not the actor or the actor's spouse, are
                // alive, have fertility years left, and do not already hold a permit.
                return actor.House.LivingMemberList.Where(m =>
                    m != actor && m.IsAlive() && m != PersonalDom.GetSpouse(actor) && ChildrenDom.CalcMarriageFertilityYears(m) >0
                    && !ChildrenDom.IsPermittedToHaveNextChild(m));
            }

            internal class GrantPermitToMember : ActionIfPossibleNode
            {
                public GrantPermitToMember(Game game) : base(game, c =>
                    new PermitNextChildAction(game, c.GetCharacter("Actor"), c.GetCharacter("HouseMember")))
                {
                    // Approval −1..1 maps to 0..2 and kinship 0..1 maps to 1..2, and the product
                    // is squared. For example, approval 0 with kinship 1 gives (1·2)² = 4, while
                    // approval −1 gives 0.
                    Utility = new Square(new Multiply(
                        new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "HouseMember"), -1.0f, 1.0f, 0.0f, 2.0f),
                        new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "HouseMember", false), 0.0f, 1.0f, 1.0f, 2.0f)));
                }
            }

            internal class AdoptHouseMember : ActionIfPossibleNode
            {
                public AdoptHouseMember(Game game) : base(game, c => new AdoptMemberAction(game, c.GetCharacter("Actor")))
                {
                    Utility = new ConstantValue(0.02f);
                }
            }
        }
    }
}

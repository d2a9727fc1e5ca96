/*
 * Gives an AI house a chance to remove one of its own council members. The outer selector takes
 * the acting house's council members, binds each in turn to the context key "TargetMember", and
 * hands it to FireSpecificCouncilMember wrapped in a ProbabilityNode. That node's utility weighs
 * approval, moral and legal pressure, kinship, skill and how recently the target was seated. A "No
 * Council Members" fallback with a tiny constant utility sits beside them. The context must
 * already hold the acting character and house under "Actor".
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.AI
{
    internal class FireCouncilMembers : ForEachUtilitySelectorNode<Character>
    {
        private readonly RolesDom RolesDom;

        /// <summary>
        /// The selector's own utility is the constant 1; the per-member child and
        /// ExecutionState.Failure are handed to the base together.
        /// </summary>
        public FireCouncilMembers (Game game) : base(game, new ConstantValue(1), "TargetMember", 
            new ProbabilityNode(game, new FireSpecificCouncilMember(game)), ExecutionState.Failure) {
            
            // Resolved once here and reused by every GetElements call.
            RolesDom = Game.Domains.Get<RolesDom>();
            // The fallback is named for the case where GetElements yields nothing. Its utility of
            // 0.0001 is far below the scoring branch, which always adds a constant 1 inside its
            // sum.
            AddChildNode(new SuccessNode(Game, "No Council Members", new ConstantValue(0.0001f)));
        }

        protected override System.Collections.Generic.IEnumerable<Character> GetElements(System.Collections.Generic.Dictionary<string, object> context) {
            // Every element is a sitting council member read from the "Actor" house. That is what
            // the nested utility assumes when it unwraps GetRole(...).Value for the target.
            return RolesDom.GetCouncilMembers(context.GetHouse("Actor"));
        }

        /// <summary>
        /// Removes "TargetMember" from the council on behalf of "Actor". The
        /// RemoveFromCouncilAction is built from the context by the lambda, so both keys must be
        /// bound before this node runs.
        /// </summary>
        class FireSpecificCouncilMember : ActionIfPossibleNode {
            public FireSpecificCouncilMember(Game game) : base(game, c => new RemoveFromCouncilAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetMember"))) {
                // Kept as a local so the YearsSinceLastAction lambda can look up the target's
                // current role each time it is evaluated, long after the constructor has returned.
                var rolesDom = Game.Domains.Get<RolesDom>();
                // The score is ProbFromMTTH(1, 150, s to the fifth power), where s sums several
                // terms. They are the constant 1, mutual approval mapped -1..1 onto -0.5..1.5, and
                // political-comfort-adjusted moral strength of FiredFromCouncilCrime mapped -10..0
                // onto 20..0. Then come adjusted charges mapped -10..0 onto -30..0, kinship, skill
                // in the current seat (the null key picks that mode), and years since this seating
                // mapped 0..2 onto 1..0. Example: terms 1, 0.5, 0, 0, 0, 0.5 and 0 give s = 2 and
                // 32.
                Utility = new Heuristics.ProbFromMTTH(1, 150,
                                        new Power(
                                                  new Sum(
                                                          new ConstantValue(1), //Always looking for new people
                                                          new LinearMap(new
                                                                        AdjSumMutualApprovals(Game, "Actor",
                                                                                              "TargetMember"),
                                                                        -1,
                                                                        1,
                                                                        -0.5f, 1.5f),
                                                          new LinearMapClamp(new FactorPoliticalComfortHeuristic(Game,
                                                                                        new AdjMoralStrength(Game,
                                                                                                             rolesDom.FiredFromCouncilCrime,
                                                                                                             "Actor",
                                                                                                             "TargetMember"), "Actor"),
                                                                    -10, 0, 20, 0),
                                                          new LinearMapClamp(new FactorPoliticalComfortHeuristic(Game,
                                                                    new
                                                                    AdjChargedAgainst(Game, "Actor",
                                                                                      "TargetMember"), "Actor"),
                                                                    -10, 0, -30, 0),
                                                          
                                                          new AdjKinshipFactor(Game,
                                                                           "Actor",
                                                                           "TargetMember",
                                                                           false),
                                                          new SkillLevelInRoleCalc(Game,"TargetMember", null),
                                                          new LinearMapClamp(
                                                                  new Heuristics.YearsSinceLastAction(
                                                                          c =>
                                                                                  new ChangeOrAppointCouncilMemberNPCAction(
                                                                                          Game,
                                                                                          c.GetCharacter("Actor"),
                                                                                          c.GetCharacter("TargetMember"),
                                                                                          rolesDom.GetRole(
                                                                                                  c.GetCharacter(
                                                                                                          "TargetMember")).Value)
                                                                  ),
                                                                  0,
                                                                  2, 1, 0)
                                                ), new ConstantValue(5)));

            }
        }
    }
}

/*
 * Lets an AI house reshuffle its council in two passes run in sequence: first filling or replacing
 * seats from members not yet on the council, then moving sitting members between seats. The
 * promotion pass loops over roles, binding "Role" and "CurrentCouncilMember". For each role it
 * scores eligible non-council members, bound as "Member", against keeping the incumbent. The swap
 * pass loops over council members ("Member", "MemberRole") and over the other roles ("SwapRole",
 * "SwapMember"), scoring moves with mean-time-to-happen heuristics. Every step reads the acting
 * house and character from "Actor".
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Roles.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.AI
{
    internal class ManageHouseRolesRevised : SequenceNode
    {
        public ManageHouseRolesRevised (Game game) : base (game, new ConstantValue(1)) {
            // Child order sets run order. Promotions come first, so seats filled there are already
            // council seats when the swap pass reads membership; each pass is gated by its own
            // ProbabilityNode.
            AddChildNode(new ProbabilityNode(Game, new PromoteCouncilMembers(Game)));
            AddChildNode(new ProbabilityNode(Game, new SwapCouncilMembers(Game)));
        }

        /// <summary>
        /// Binds each HouseRole from GetElements to "Role" and passes it to ConsiderCandidates,
        /// with a constant utility of 1 for the selector itself.
        /// </summary>
        class PromoteCouncilMembers : ForEachUtilitySelectorNode<HouseRole> {
            
            readonly RolesDom RolesDom;
            
            public PromoteCouncilMembers (Game game) : base(game, "Role", new ConsiderCandidates(game)) {
                RolesDom = Game.Domains.Get<RolesDom>();
                Utility = new ConstantValue(1);
                // Named for the case where GetElements returns no roles, which happens when nobody
                // is free to promote.
                AddChildNode(new SuccessNode(Game, "No Empty Seats", new ConstantValue(0.001f)));
            }

            protected override System.Collections.Generic.IEnumerable<HouseRole> GetElements(System.Collections.Generic.Dictionary<string, object> context) {
                // Roles are offered only while the house has at least one living member who can
                // hold a role and is not already on the council. Example: a house whose eligible
                // members all sit on the council gets an empty sequence, so no candidate is
                // weighed.
                if (context.GetHouse("Actor").LivingMemberList.Any(m => RolesDom.CanBeInARole(m) && !RolesDom.IsCouncilMember(m)))
                    return RolesDom.GetRoles();
                return System.Linq.Enumerable.Empty<HouseRole>();
            }

            protected override void ModifyContext(System.Collections.Generic.Dictionary<string, object> context, HouseRole element) {
                // Stores the current holder of this role for the keep-incumbent branch below. Both
                // checks in ConsiderCandidates treat null here as an empty seat.
                context["CurrentCouncilMember"] = RolesDom.GetCouncilMember(context.GetHouse("Actor"), element);
            }

            /// <summary>
            /// For one role, weighs each free house member as an appointee against leaving the
            /// current holder in place.
            /// </summary>
            class ConsiderCandidates : ForEachUtilitySelectorNode<Character> {

                readonly RolesDom RolesDom;
                
                /// <summary>
                /// Each free member is bound as "Member" and passed to PromoteCouncilMember.
                /// </summary>
                public ConsiderCandidates(Game game) : base(game, "Member", 
                    new PromoteCouncilMember(game)) {
                    RolesDom = Game.Domains.Get<RolesDom>();
                    // Utility is a seat factor (1 when the seat is empty, 0.5 when filled) times
                    // the role's balance need mapped 0..1 onto 1..2. Examples: an empty seat with
                    // need 1 gives 1 × 2 = 2; a filled seat with need 0 gives 0.5 × 1 = 0.5.
                    Utility = new Multiply(
                        new GetValueCalc("Council Member in Role", c => RolesDom.GetCouncilMember(c.GetHouse("Actor"), (HouseRole) c["Role"]) == null ? 1 : 0.5f),
                        //So empty seats are twice as desirable as filled seats.
                        new LinearMap(new HouseRoleNeedForBalance(Game, "Actor", "Role"),0,1,1,2)
                    );
                    // The keep-incumbent score is 0 for an empty seat. Otherwise it is the cube of
                    // skill in the role × approvals mapped -2, 0, 2 onto 0, 1, 2 × kinship mapped
                    // 0..0.85 onto 1..1.5 × (1.5 − 2 × comfort-adjusted moral strength of
                    // FiredFromCouncilCrime). Example: skill 0.6, approvals 0, kinship 0 and moral
                    // term 0 give 0.6 × 1 × 1 × 1.5 = 0.9, cubed 0.729. A moral term above 0.75
                    // makes the last factor, and so the cube, negative.
                    AddChildNode(new SuccessNode(Game, LazyText.Get("Leave current council member in place"),
                                                 new IfThenElse(
                                                         c =>
                                                         RolesDom.GetCouncilMember(c.GetHouse("Actor"),
                                                                                   (HouseRole) c["Role"]) !=
                                                         null,
                                                         new Cube(
                                                                 new Multiply(
                                                                         new SkillLevelInRoleCalc(Game,"CurrentCouncilMember","Role"),
                                                                         new ThreePointMapClamp(
                                                                                 new AdjSumMutualApprovals(
                                                                                         Game, "Actor",
                                                                                         "CurrentCouncilMember"),
                                                                                 -2, 0, 2, 0, 1, 2),
                                                                         new LinearMap(
                                                                                 new AdjKinshipFactor(Game,
                                                                                                  "Actor",
                                                                                                  "CurrentCouncilMember",
                                                                                                  false),
                                                                                 0, 0.85f, 1, 1.5f),
                                                                         new Sum( 1.5f,
                                                                                  new Multiply(
                                                                                          -2,
                                                                                          new FactorPoliticalComfortHeuristic
                                                                                                  (Game,
                                                                                                   new AdjMoralStrength(
                                                                                                           Game,
                                                                                                           RolesDom.FiredFromCouncilCrime,
                                                                                                           "Actor",
                                                                                                           "CurrentCouncilMember"
                                                                                                   )))))),
                                                         new ConstantValue(0)
                                                 ))
                    );
                }

                public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context) {
                    // The role's string form is concatenated straight into the display label.
                    return LazyText.Get("Consider Candidates in " + ((HouseRole) context["Role"]));
                }

                protected override System.Collections.Generic.IEnumerable<Character> GetElements(System.Collections.Generic.Dictionary<string, object> context) {
                    var role = (HouseRole) context["Role"];
                    // Candidates are every living member who can hold a role and is not on the
                    // council, the same test that gates roles in PromoteCouncilMembers. So this
                    // list is non-empty whenever a role was offered, and it does not depend on
                    // which role is bound.
                    return context.GetHouse("Actor").LivingMemberList.Where(
                            m => RolesDom.CanBeInARole(m) && !RolesDom.IsCouncilMember(m));
                }

                /// <summary>
                /// Appoints "Member" to "Role" through ChangeOrAppointCouncilMemberNPCAction, built
                /// from the context by the lambda.
                /// </summary>
                class PromoteCouncilMember : ActionIfPossibleNode {
                    public PromoteCouncilMember(Game game) : base(game, c => new ChangeOrAppointCouncilMemberNPCAction(game, c.GetCharacter("Actor"), c.GetCharacter("Member"), 
                    (HouseRole) c["Role"])) {
                        // Uses the same cubed product of skill, approval and kinship factors as
                        // the keep-incumbent branch, without its moral factor, so candidate and
                        // holder are weighed on matching terms. Example: skill 0.8, approvals 2
                        // (mapped to 2) and kinship 0 (mapped to 1) give 1.6, cubed 4.096.
                        Utility = new Cube(
                            new Multiply(
                                new SkillLevelInRoleCalc(Game,"Member","Role"),
                                new ThreePointMapClamp(
                                        new AdjSumMutualApprovals(Game, "Actor", "Member"),
                                        -2, 0, 2, 0, 1, 2),
                                new LinearMap(
                                        new AdjKinshipFactor(Game, "Actor", "Member", false),
                                        0, 0.85f, 1, 1.5f)));
                    }
                }
            }
        }

        /// <summary>
        /// Loops over sitting council members, binding each as "Member", and asks whether to move
        /// them to another seat.
        /// </summary>
        class SwapCouncilMembers : ForEachUtilitySelectorNode<Character> {
            readonly RolesDom RolesDom;


            /// <summary>
            /// The selector's utility is 0.5; the per-member child is wrapped in a ProbabilityNode
            /// and passed to the base with ExecutionState.Failure.
            /// </summary>
            public SwapCouncilMembers(Game game) : base(game, new ConstantValue(0.5f), "Member",
                                                        new ProbabilityNode(game, new ConsiderSwappingWith(game)), ExecutionState.Failure) {
                RolesDom = Game.Domains.Get<RolesDom>();
                // Named for a house with no council members, where GetElements yields nothing.
                AddChildNode(new SuccessNode(Game, "No Council Members", new ConstantValue(0.00001f)));
            }

            protected override System.Collections.Generic.IEnumerable<Character> GetElements(System.Collections.Generic.Dictionary<string, object> context) {
                return RolesDom.GetCouncilMembers(context.GetHouse("Actor"));
            }

            protected override void ModifyContext(System.Collections.Generic.Dictionary<string, object> context, Character element) {
                // Records the member's current seat, unwrapped with .Value. ConsiderSwappingWith
                // reads it to exclude that seat and to score staying or swapping.
                context["MemberRole"] = RolesDom.GetRole(element).Value;
            }

            /// <summary>
            /// For one council member, scores each other role as a destination, alongside a
            /// small-utility option to stay put.
            /// </summary>
            class ConsiderSwappingWith : ForEachUtilitySelectorNode<HouseRole> {
                readonly RolesDom RolesDom;

                /// <summary>
                /// Each destination role is bound to "SwapRole" and passed to SwapCharacter through
                /// a ProbabilityNode given ExecutionState.Failure.
                /// </summary>
                public ConsiderSwappingWith(Game game) : base(game, "SwapRole",
                                                              new ProbabilityNode(game, new SwapCharacter(game), ExecutionState.Failure)) {
                    RolesDom = Game.Domains.Get<RolesDom>();
                    AddChildNode(new SuccessNode(Game, "Don't move character's council position", new ConstantValue(0.0001f)));
                    // Utility is ProbFromMTTH(1, s to the fourth), where s has two terms. One is
                    // the member's skill in the current seat divided by their best skill, mapped
                    // 0.5..1 onto 0..2. The other is years since their appointment to that seat,
                    // mapped 0..2 onto 1..0. Example: a ratio of 0.75 gives 1 and an appointment
                    // this year gives 1, so s = 2 and s to the fourth is 16.
                    Utility = new Heuristics.ProbFromMTTH(1, new Power(new Sum(new LinearMapClamp(new Divide( 
                                                                                                new
                                                                                                SkillLevelInRoleCalc(
                                                                                                        Game,
                                                                                                        "Member",
                                                                                                        "MemberRole"),
                                                                                                new
                                                                                                BestSkillLevelHeuristic(
                                                                                                        Game,
                                                                                                        "Member")
                                                                                                ), 0.5f, 1, 0, 2),
                                                                 new LinearMapClamp(
                                                                                   new Heuristics.YearsSinceLastAction(
                                                                                                c => new ChangeOrAppointCouncilMemberNPCAction(Game,
                                                                                                                                               c.GetCharacter("Actor"),
                                                                                                                                               c.GetCharacter("Member"),
                                                                                                                                               (HouseRole)c["MemberRole"])
                                                                                                ),
                                                                                   0,
                                                                                   2, 1, 0)), new ConstantValue(4)));

                }

                public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context) {
                    return LazyText.Get("Consider Moving ", context.GetCharacter("Member"));
                }

                protected override System.Collections.Generic.IEnumerable<HouseRole> GetElements(System.Collections.Generic.Dictionary<string, object> context) {
                    // Every role except the member's current one is a destination, whether
                    // occupied or vacant.
                    var role = (HouseRole) context["MemberRole"];
                        return RolesDom.GetRoles().Where(r => r != role);
                }

                protected override void ModifyContext(System.Collections.Generic.Dictionary<string, object> context, HouseRole element) {
                    // "SwapMember" is the destination's current holder, null for a vacant seat.
                    // SwapCharacter tests it to choose between a swap score and a plain move.
                    context["SwapMember"] = RolesDom.GetCouncilMember(context.GetHouse("Actor"), element);
                }

                /// <summary>
                /// Moves "Member" into "SwapRole" through ChangeOrAppointCouncilMemberNPCAction.
                /// </summary>
                class SwapCharacter : ActionIfPossibleNode {

                    public SwapCharacter(Game game) : base(game, c => new ChangeOrAppointCouncilMemberNPCAction(game, c.GetCharacter("Actor"), c.GetCharacter("Member"),
                                                                                                         (HouseRole) c["SwapRole"])) {
                        // Utility is ProbFromMTTH(1, s to the fourth). s starts with the member's
                        // skill ratio in the destination mapped 0.5..1 onto 2..0, the reverse
                        // direction of the ratio in ConsiderSwappingWith. If the seat is held, s
                        // adds the holder's ratios in "MemberRole" and "SwapRole", each mapped
                        // 0.5..1 onto 0..2. It also adds years since the holder was appointed to
                        // "MemberRole", mapped 0..2 onto 1..0. A vacant seat adds 0. Example:
                        // vacant seat with member ratio 0.5 gives s = 2, so 16; a ratio of 1 gives
                        // 0.
                        Utility = new Heuristics.ProbFromMTTH(1,
                                                new Power(new Sum(new LinearMapClamp(new Divide(
                                                                                                new
                                                                                                SkillLevelInRoleCalc(
                                                                                                        Game,
                                                                                                        "Member",
                                                                                                        "SwapRole"),
                                                                                                new
                                                                                                BestSkillLevelHeuristic(
                                                                                                        Game,
                                                                                                        "Member")
                                                                                                ), 0.5f, 1, 2, 0),
                                                                          new IfThenElse("If Considering Swap",
                                                                                         c => c["SwapMember"] != null,
                                                                                         new Sum( "Swap with another Council Member",
                                                                                                  new
                                                                                                  LinearMapClamp(new Divide(
                                                                                                                         new
                                                                                                                         SkillLevelInRoleCalc(
                                                                                                                                 Game,
                                                                                                                                 "SwapMember",
                                                                                                                                 "MemberRole"),
                                                                                                                         new
                                                                                                                         BestSkillLevelHeuristic(
                                                                                                                                 Game,
                                                                                                                                 "SwapMember")
                                                                                                                 ),
                                                                                                                 (float)
                                                                                                                         0.5,
                                                                                                                 1, 0, 2),
                                                                                                  new
                                                                                                  LinearMapClamp(new Divide(
                                                                                                                         new
                                                                                                                         SkillLevelInRoleCalc(
                                                                                                                                 Game,
                                                                                                                                 "SwapMember",
                                                                                                                                 "SwapRole"),
                                                                                                                         new
                                                                                                                         BestSkillLevelHeuristic(
                                                                                                                                 Game,
                                                                                                                                 "SwapMember")
                                                                                                                 ),
                                                                                                                 (float)
                                                                                                                         0.5,
                                                                                                                 1, 0, 2),
                                                                                                  new
                                                                                                  LinearMapClamp(new Heuristics.YearsSinceLastAction(
                                                                                                                         c =>
                                                                                                                         new ChangeOrAppointCouncilMemberNPCAction(Game,
                                                                                                                                 c.GetCharacter("Actor"),
                                                                                                                                 c.GetCharacter("SwapMember"),
                                                                                                                                 (HouseRole)
                                                                                                                                 c["MemberRole"])), 0,2,
                                                                                                                 1, 0)),

                                                                                         new ConstantValue("Move to Vacant Seat", 0))
                                                                          ), new ConstantValue(4)));
                    }

                    public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context) {
                        // The destination role's string form is concatenated into the label.
                        return LazyText.Get("Considering move to " + context["SwapRole"]);
                    }
                }
            }
        }
    }

}

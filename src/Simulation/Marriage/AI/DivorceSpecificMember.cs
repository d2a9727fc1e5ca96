/*
 * AI action node in which the actor breaks up the marriage of a house member. The node reads
 * "Actor", "Member" and "MemberSpouse" from the context. Its utility comes from a
 * mean-time-to-happen style probability. That probability combines the moral cost of the divorce
 * and a cruel actor's wish to break up an approved-of marriage of a disliked member. It also
 * covers the case of a childless close kinsman who outlives his spouse in fertility, and penalises
 * undoing a marriage the actor recently arranged.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI {
	using Engine.AI.ActionTree;
	using Engine.AI.CalculationTree;
	using Engine.Marriage;
	using Engine.Marriage.Actions;
	using Actions;
	using ChildrenSys.AI.Calculations;
	using Core;
	using Kinship.AI;
	using Morality.AI;
	using Relationships.AI;
	using Traits;
	using Traits.AI;
	using Traits.Core;
	using Calculations;

	class DivorceSpecificMember : ActionIfPossibleNode {
		public DivorceSpecificMember(Game game) : base(game, (context) => new DivorceMemberAction(game, context.GetCharacter("Actor"), context.GetCharacter("Member"))) {
			MarriageDom marriageDom = Game.Domains.Get<MarriageDom>();
			Utility = new Heuristics.ProbFromMTTH(10.0f, 1000,
			                                      new LinearMapClamp("Morality",
			                                                                       new AdjMoralStrength(Game, marriageDom.GrantedDivorceCrime, "Actor", "MemberSpouse"),
			                                                                       -1, 0, 4, 1),
			                                      new ThreePointMapClamp("Happily married enemy",
			                                                                  new Multiply(new TraitToMultiplier<Cruel>(Game, "Actor", 1.25f), new AdjApprovalTo(Game, "Actor", "Member"), new ApprovalTo(Game, "Member", "MemberSpouse")),
							                                                  -1, 0,	1, 1,	10, 100),
			                                      new ThreePointMapClamp("Childless close kin with infertile spouse",
			                                                             new Multiply(new TraitToMultiplier<Tribal>(Game, "Actor", 1.75f),
			                                                                                    new ThreePointMapClamp(new NumChildrenCalc("Member"),
						                                                                                                0, 1, 2,	1, .25f, 0),
						                                                                                    new AdjKinshipFactor(Game, "Actor", "Member", true), 
			                                                                                        new LinearMapClamp(new Sum(new RemainingFertilityCalc(Game, "Member"),
			                                                                                                                   new Multiply(-1, new RemainingFertilityCalc(Game, "MemberSpouse"))), 0, 30, 0, 1)),
			                                                             0, .1f, 0.85f, 	10, 2.5f, 1),
			                                      new LinearMapClamp("Consistency with past actions", new Heuristics.YearsSinceLastAction((context) => new ArrangeMarriageAction(Game, context.GetCharacter("Actor"), context.GetCharacter("Member"))),
			                                                         0, 4, 100, 1));
		}
	}
}

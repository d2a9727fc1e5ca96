/*
 * AI behaviour that decides whether a married character divorces or asks to divorce their spouse.
 * The selector checks first whether a spouse is present, then considers the divorce through a
 * probability node. The utility of that node is built from several weighted heuristics. They cover
 * the time since the actor arranged a marriage, how comfortable the divorce is morally and
 * politically, approval of the spouse, urgency to have children, sexual compatibility and a Tribal
 * personality. When the action is chosen, GetAction picks a direct divorce or a request, depending
 * on who holds marriage authority over the actor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Marriage.Actions;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI {
internal class ConsiderDivorcingSpouse : SelectorNode {
		public ConsiderDivorcingSpouse(Game game) : base(game, new ConstantValue(1)) {
			// The inverted spouse check goes first, so having no spouse is settled before the
			// divorce branch is looked at.
			AddChildNode(new InverterDecorator(Game, new HasSpouseCheck(Game)));
			AddChildNode(new ProbabilityNode(Game, new DivorceSpouse(Game)));
		}

		public class DivorceSpouse : ActionIfPossibleNode {
			private readonly MarriageDom MarriageDom;

			public DivorceSpouse(Game game) : base(game, context => new DivorceSpouseAction(game, context.GetCharacter("Actor"))) {
				MarriageDom = Game.Domains.Get<MarriageDom>();
				// Each factor reads the "Actor" and "Spouse" context keys. Those keys must be
				// filled for every heuristic below to evaluate.
				Utility = new MostlyDeterministic(1f, 25, 
				                                  new ConstantValue(.75f),
				                                  new LinearMapClamp("Consistency with past actions", new Heuristics.YearsSinceLastAction((context) => new ArrangeMarriageAction(Game, context.GetCharacter("Actor"), context.GetCharacter("Actor"))),
				                                                     0, 4, 2, 0),
				                                  new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, MarriageDom.GrantedDivorceCrime, "Actor", "Spouse")),
				                                                         -1, 0, 1, 1, 0, -1),
				                                  new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "Spouse"),
				                                                    -1, 0, 1, -1, 0, 2),
				                                  new GetValueCalc("Urgency of Having Children with Fertile Spouse", delegate(Dictionary<string, object> c) {
				                                                                                                  	Character actor = c.GetCharacter("Actor");
				                                                                                                  	Character spouse = Game.Domains.Get<PersonalDom>().GetSpouse(actor);
				                                                                                                  	ChildrenDom childrenDom = Game.Domains.Get<ChildrenDom>();
				                                                                                                  	// Applies only while the actor still has more than
				                                                                                                  	// two fertile years and the spouse has five or
				                                                                                                  	// fewer. With no spouse, as when the AI tree is
				                                                                                                  	// inspected for an unmarried actor, it gives 0.
				                                                                                                  	if (spouse != null && childrenDom.CalcPersonalFertilityYears(actor) > 2 &&
				                                                                                                  	    childrenDom.CalcPersonalFertilityYears(spouse) <= 5) {
				                                                                                                  		// Fewer children means more urgency, and the value
				                                                                                                  		// is negative. A Tribal actor with one child gives
				                                                                                                  		// max(0, 3-1)/3 * 1.5 * -1 = -1.0. A childless
				                                                                                                  		// Individualistic actor gives -0.67. Three or more
				                                                                                                  		// children give 0.
				                                                                                                  		CharacterTraits actorTraits = actor.Get<CharacterTraits>();
				                                                                                                  		// Tribal takes precedence: an actor with both traits
				                                                                                                  		// gets 1.5, not 0.67.
				                                                                                                  		float traitMult = actorTraits.Is<Tribal>() ? 1.5f : (actorTraits.Is<Individualistic>() ? .67f : 1f);
				                                                                                                  		return Math.Max(0, 3 - actor.ChildList.Count) / 3f * traitMult * -1f;
				                                                                                                  	}
				                                                                                                  	return 0f;
				                                                                                                  }),
				                                  new LinearMapClamp(new Heuristics.AreSexuallyCompatible(Game, "Actor", "Spouse"), 0, 1, -.5f, 0),
				                                  new ThreePointMapClamp("Actor Personality", new HasTrait<Tribal>(Game, "Actor"), -1, 0, 1, -.25f, 0, .25f));
			}

			/// <summary>
			/// An actor who is their own marriage authority divorces outright. Anyone else can only
			/// ask the authority for a divorce, through AskForDivorceAction.
			/// </summary>
			public override ICharacterAction GetAction(Dictionary<string, object> context) {
				Character actor = context["Actor"] as Character;
				if (MarriageDom.IdentifyMarriageAuthority(actor) == actor)
					return new DivorceSpouseAction(Game, actor);
				return new AskForDivorceAction(Game, actor);
			}
		}
	}
}

/*
 * AI branch in which an actor may revoke next-child permits. An outer probability node wraps a
 * loop over female characters at the actor's location whose permit the actor can revoke. For each
 * one the loop stores TargetCharacter and TargetSpouse in the shared context and then gives a
 * nested probability node the chance to run RevokeNextChildPermitAction. That node's utility comes
 * from ProbFromMTTH over combined trait, approval and kinship terms.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.AI
{
	class ConsiderRevokingChildPermits : ProbabilityNode
	{
		public ConsiderRevokingChildPermits(Game game) : base(game, new ConsiderRevokingEachPermit(game)) { }

		internal class ConsiderRevokingEachPermit : ForEachSequenceNode<Character>
		{
			private readonly ChildrenDom ChildrenDom;
			private readonly PersonalDom PersonalDom;

			public ConsiderRevokingEachPermit(Game game) : base(game, new ConstantValue(.25f), "TargetCharacter", new ProbabilityNode(game, new RevokeSpecificPermit(game)))
			{
				ChildrenDom = Game.Domains.Get<ChildrenDom>();
				PersonalDom = Game.Domains.Get<PersonalDom>();
			}

			/// <summary>
			/// The context must hold the acting Character under "Actor".
			/// </summary>
			protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
			{
				var actor = context["Actor"] as Character;
				return actor.Location.LocatedCharacterList.Where(c => c.Sex == BiologicalSex.Female && ChildrenDom.RevokeNextChildPermit.CanRevokeNextChildPermit(actor, c));
			}

			protected override void ModifyContext(Dictionary<string, object> context, Character element)
			{
				// Reads back the current element under the "TargetCharacter" key named in the base
				// constructor, so the spouse lookup matches the character being considered.
				context["TargetSpouse"] = PersonalDom.GetSpouse(context.GetCharacter("TargetCharacter"));
			}

			internal class RevokeSpecificPermit : ActionIfPossibleNode
			{
				/// <summary>
				/// The action is built from the context at run time, so it uses whichever
				/// TargetCharacter the loop has just set.
				/// </summary>
				public RevokeSpecificPermit(Game game) : base(game, (c) => new RevokeNextChildPermitAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
				{
					// Five terms are summed: the Cruel trait, the actor's approval of the target
					// and of the spouse, and the actor's kinship with each. Every term is mapped
					// and clamped on its own first. Power combines the sum with a constant 6, and
					// the result goes to ProbFromMTTH along with 1 and 150.
					Utility = new Heuristics.ProbFromMTTH(1, 150, new Power(new Sum(
						new LinearMapClamp(new HasTrait<Cruel>(Game, "Actor"), -1, 1, .5f, -.5f),
						new ThreePointMapClamp(new AdjApprovalTo(game, "Actor", "TargetCharacter"), -1, -.5f, 1, -1, 0, 3),
						new ThreePointMapClamp(new AdjApprovalTo(game, "Actor", "TargetSpouse"), -1, -.5f, 1, -1, 0, 3),
						new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "TargetCharacter", false), 0, .85f, 0, 1),
						new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "TargetSpouse", false), 0, .85f, 0, 1)),
						new ConstantValue(6)));
				}
			}
		}
	}
}

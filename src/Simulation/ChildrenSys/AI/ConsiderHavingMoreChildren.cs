/*
 * Sets up an AI probability node whose one child, when its action is possible, creates a
 * ResolveToHaveMoreChildrenAction for the "Actor" character. The utility adds four terms, raises
 * the sum through Power with a constant 4, and passes the result to ProbFromMTTH.
 */
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.AI
{
	internal class ConsiderHavingMoreChildren : ProbabilityNode
	{
		public ConsiderHavingMoreChildren(Game game) : base(game, new HaveMoreChildren(game))
		{
		}

		class HaveMoreChildren : ActionIfPossibleNode
		{
			public HaveMoreChildren(Game game) : base(game, c => new ResolveToHaveMoreChildrenAction(game, c.GetCharacter("Actor")))
			{
				// The four terms are the actor's child count, the Tribal trait, house population
				// comfort, and years since the actor last resolved to stop having children.
				// ConsiderNotHavingMoreChildren mirrors them, with the Tribal sign flipped and the
				// opposite action timed, so tune the two together.
				Utility = new Heuristics.ProbFromMTTH(1, new Power(new Sum(
					new ThreePointMapClamp(
						new NumChildrenCalc("Actor"),
						0, 3,5,
						-1, 0, .5f),
					new LinearMap(
						new HasTrait<Tribal>(Game, "Actor"),
						-1, 1, .35f, -.35f),
					new ThreePointMapClamp(
						new HousePopulationComfort(Game),
						-1,-.5f, 0,
						2, 1, 0),
					new LinearMapClamp(
						new Heuristics.YearsSinceLastAction(c => new ResolveToStopHavingChildrenAction(Game, c.GetCharacter("Actor"))),
						0, 3,
						1, 0)),
					new ConstantValue(4)));
			}
		}
	}
}

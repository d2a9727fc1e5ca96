/*
 * Decides whether an actor with a spouse asks for a divorce, using a selector that tries its
 * children in order until one succeeds. The first child is an inverted spouse check, so an actor
 * without a spouse succeeds there and the request branch is never reached. A married actor falls
 * through to a probability node around the request. Its chance comes from a 40-year mean time to
 * happen, adjusted by factors: approval of the spouse, the Tribal and Kind traits, shared
 * children, sexual compatibility, the moral weight of divorce, and time since the last request.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI
{
    class ConsiderAskingForDivorce : SelectorNode
    {
        public ConsiderAskingForDivorce(Game game) : base(game)
        {
            // Without a spouse the check fails and the inverter turns that into success, which
            // ends the selector.
            AddChildNode(new InverterDecorator(Game, new HasSpouseCheck(Game)));
            AddChildNode(new ProbabilityNode(Game, new AskForDivorce(Game)));
        }

        private class AskForDivorce : ActionIfPossibleNode
        {
            /// <summary>
            /// Each evaluation builds a fresh request action for whoever is bound to "Actor" in the
            /// context.
            /// </summary>
            public AskForDivorce(Game game) : base(game, (context) => new AskForDivorceAction(game, context.GetCharacter("Actor")))
            {
                MarriageDom marriageDom = Game.Domains.Get<MarriageDom>();

                // Each linear map takes an input range and then an output range. For example, the
                // recency term sends 0 years since the last request to 20 and 5 years to 1,
                // clamped. The moral term sends -1 to 1 and 1 to 0.05.
                Utility = new Heuristics.ProbFromMTTH(TimeDom.YearsToTicks(40f), new ICalculationNode[] {
                    new Square(
                        new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "Spouse"), -1, -0.01f, 1, 0.1f, 1, 1000)),
                    new TraitToMultiplier<Tribal>(Game, "Actor", 1.5f),
                    new TraitToMultiplier<Kind>(Game, "Actor", 1.25f),
                    new LinearMap(new GetValueCalc("Have Mutual Children", (context) => {
                        // Yields 1 only when the actor and spouse share at least one child, which
                        // the map after this lambda turns into a factor of 2 instead of 1.
                        if (context.GetCharacter("Spouse") == null)
                        {
                            return 0;
                        }

                        // Checks each of the actor's children against the spouse's child list, so
                        // the cost grows with the product of the two list sizes.
                        if (context.GetCharacter("Actor").ChildList.Any(child => context.GetCharacter("Spouse").ChildList.Contains(child)) == false)
                        {
                            return 0;
                        }

                        return 1;
                    }), 0, 1, 1, 2),
                    new LinearMap(
                        new Heuristics.AreSexuallyCompatible(Game, "Actor", "Spouse"), 0, 1, 0.2f, 1),
                    new LinearMapClamp(
                        new AdjMoralStrength(Game, marriageDom.GrantedDivorceCrime, "Actor", "Spouse"), -1, 1, 1, 0.05f),
                    //Only ask for a divorce if we haven't asked for a divorce recently
                    new LinearMapClamp(new Heuristics.YearsSinceLastAction((context) => { return new AskForDivorceAction(game, context.GetCharacter("Actor")); }, false), 0, 5, 20, 1)
                });
            }
        }
    }
}

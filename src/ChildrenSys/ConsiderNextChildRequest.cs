/*
 * Decides whether a married, free actor asks the house head for more children. The selector's
 * children are added in a fixed order: first a branch for an actor with no spouse, then an arrest
 * check, and only after those the weighted request branch. The request branch turns a 60-unit mean
 * time to happen, scaled by approval, morality, traits, marriage situation, house comfort and
 * recent requests, into a chance per evaluation. When that chance fires, it tries the two request
 * actions in sequence.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    // Does a married character want to ask for more children?
    class ConsiderNextChildRequest : SelectorNode
    {
        public ConsiderNextChildRequest(Game game)
            : base(game)
        {
            // The inverter flips the spouse check, so this branch succeeds for an actor who has no
            // spouse.
            this.AddChildNode(new InverterDecorator(this.Game, new HasSpouseCheck(this.Game)));
            // The arrest check reads the character stored under "Actor" in the context.
            this.AddChildNode(new IsUnderArrestCheck(this.Game, "Actor"));
            this.AddChildNode(new ConsiderNextChildRequestIfMarried(this.Game));
        }

        /// <summary>
        /// Chance-driven branch that only runs once the unmarried and arrest checks have been
        /// passed.
        /// </summary>
        private class ConsiderNextChildRequestIfMarried : ProbabilityNode
        {
            public ConsiderNextChildRequestIfMarried(Game game) : base(game)
            {
                // Both domains are fetched once here, and the lambdas below capture them instead
                // of looking them up on every evaluation.
                PersonalDom personal = this.Game.Domains.Get<PersonalDom>();
                ChildrenDom childrenDom = this.Game.Domains.Get<ChildrenDom>();
                // Reading the arguments as input range then output range: approval to the head of
                // -1 maps to 2.0 and +1 maps to 0.1. House comfort of 0.5 (Good) maps to 0.1 +
                // 0.5/2 × 1.8 = 0.55, and 0 (Neutral) maps to 1.0. A request made 0 years ago
                // gives 100, one made 1 year ago gives 50.5, and one made 2 or more years ago
                // gives 1.0. A spouse who is the head gives 0.25 instead of 1.0.
                SequenceNode requestChildren = new SequenceNode(game, new Heuristics.ProbFromMTTH(60.0f,
                    
                    new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "CurrentHead"), -1.0f, 1.0f, 2.0f, 0.1f),
                    new LinearMapClamp(new MoralStrength(this.Game, childrenDom.RefusedNextChildRequestCrime, "CurrentHead", "Actor"), -1.0f, 1.0f, 0.0f, 2.0f),

                    // Trait Effects
                    new TraitToMultiplier<Tribal> (this.Game, "Actor", 0.8f),

                    // Situations
                    new LinearMap(new GetValueCalc("Is Spouse Head?", (c) => { return (personal.GetSpouse(c["Actor"] as Character) == (c["CurrentHead"] as Character)) ? 1.0f : 0.0f; }), 0, 1.0f, 1.0f, 0.25f),
                    new LinearMapClamp(new HousePopulationComfort(this.Game), 1.0f, -1.0f, 0.1f, 1.9f),

                    new LinearMapClamp(new Heuristics.YearsSinceLastAction((c) => { return new RequestNextChildPermitAction(this.Game, c.GetCharacter("Actor")); }, false), 0.0f, 2.0f, 100.0f, 1.0f),
                    new LinearMapClamp(new Heuristics.YearsSinceLastAction((c) => { return new RequestToHaveMoreChildrenAction(this.Game, c.GetCharacter("Actor")); }, false), 0.0f, 2.0f, 100.0f, 1.0f)
                 ));
                // The sequence is the probability node's only child, so both requests fire
                // together or not at all.
                this.AddChildNode(requestChildren);

                // The permit request is tried first. Each ActionIfPossibleNode builds a fresh
                // action for the current actor on every evaluation.
                requestChildren.AddChildNode(new ActionIfPossibleNode(game, (c) => { return new RequestNextChildPermitAction(this.Game, c.GetCharacter("Actor")); }));
                requestChildren.AddChildNode(new ActionIfPossibleNode(game, (c) => { return new RequestToHaveMoreChildrenAction(this.Game, c.GetCharacter("Actor")); }));
            }
        }
    }
}

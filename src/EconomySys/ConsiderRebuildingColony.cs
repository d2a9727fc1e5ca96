/*
 * Builds an AI decision subtree for whether an actor rebuilds a colony. A probability node wraps a
 * per-system utility selector. The selector scores colonized but unpopulated systems near the
 * actor's faction against a fixed "Choose None" option. For the system it picks, it tries a
 * RebuildColonyAction. Context keys link the nodes: "Actor" and "StarSystem" come from the caller
 * and the selector. ModifyContext adds "StarSystemNearbyRulers" and "StarSystemNearbyFactions" per
 * candidate, and the candidate's own utility reads those two keys.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    internal class ConsiderRebuildingColony : ProbabilityNode
    {
        public ConsiderRebuildingColony(Game game)
            : base(game, new ConsiderRebuildingEachColony(game))
        {
        }

        internal class ConsiderRebuildingEachColony : ForEachUtilitySelectorNode<StarSystem>
        {
            public ConsiderRebuildingEachColony(Game game)
                : base(game, "StarSystem", new RebuildSpecificColony(game))
            {
                // The fallback option has a fixed utility of 0.01, so the selector always has a
                // choice that does nothing.
                AddChildNode(new SuccessNode(this.Game, "Choose None", new ConstantValue(0.01f)));

                // The sum of the mapped money prudency term and the mapped Proud trait term is
                // raised to the fifth power before ProbFromMTTH turns it into a probability. The
                // power sharply suppresses middling scores: a sum of 0.5 becomes about 0.031, 0.8
                // about 0.33, and 1.0 stays 1.
                this.Utility = new Heuristics.ProbFromMTTH(1.0f,
                    new Power(
                        new Sum(
                            new ThreePointMapClamp(new MoneyPrudency(this.Game, RebuildColonyAction.WealthInvested), -1.0f, 0.0f, 1.0f, 0.0f, 0.5f, 1.0f),
                            new LinearMap(new HasTrait<Proud>(this.Game, "Actor"), -1, 1, 0.25f, -0.25f)),
                        new ConstantValue(5.0f)
                        )
                    );
            }

            protected override System.Collections.Generic.IEnumerable<StarSystem> GetElements(System.Collections.Generic.Dictionary<string, object> context)
            {
                // Candidates come only from the faction's nearby system list and must be colonized
                // yet unpopulated. An empty result leaves only the fallback option.
                return
                    from s in context.GetFaction("Actor").Get<Telmetra.StarDynasties.Engine.ProximitySys.FactionProximity>().NearbySystemList
                    where s.IsColonized && !s.IsPopulated()
                    select s;
            }

            protected override void ModifyContext(System.Collections.Generic.Dictionary<string, object> context, StarSystem element)
            {
                Character player = context["Actor"] as Character;
                StarSystem starSystem = element as StarSystem;

                Telmetra.StarDynasties.Engine.ProximitySys.StarProximity starProximity = starSystem.Get<Telmetra.StarDynasties.Engine.ProximitySys.StarProximity>();
                
                // This LINQ query is deferred, so the rulers are gathered only when a utility
                // reads the key. It takes the current rulers of populated systems near the
                // candidate and drops the actor. If "Actor" is not a Character, the as-cast gives
                // null and no ruler is excluded.
                context["StarSystemNearbyRulers"] = from r in
                                                        (from s in starProximity.NearbySystemList
                                                         where s.IsPopulated()
                                                         select s.GetCurrentRuler())
                                                    where r != player
                                                    select r;

                // Factions near the candidate system, which the war check in RebuildSpecificColony
                // reads.
                context["StarSystemNearbyFactions"] = starProximity.NearbyFactionList;
            }

            internal class RebuildSpecificColony : ActionIfPossibleNode
            {
                public RebuildSpecificColony(Game game)
                    : base(game, (c) => new RebuildColonyAction(game, c.GetCharacter("Actor"), c.GetStarSystem("StarSystem")))
                {
                    // The product means either factor at zero zeroes the whole utility. Average
                    // approval from nearby rulers is clamped from -0.25 up to 1.0 onto 0 to 1. The
                    // war term maps 0 to 1 and 1 to 0, so being at war with any nearby faction
                    // removes the option.
                    this.Utility = new Multiply(
                        new LinearMapClamp(new AvgApprovalFrom(this.Game, "Actor", "StarSystemNearbyRulers"), -0.25f, 1.0f, 0.0f, 1.0f),
                        new LinearMapClamp(new IsAtWarWithAnyCalc(this.Game, "Actor", "StarSystemNearbyFactions"), 0.0f, 1.0f, 1.0f, 0.0f)
                        );
                }
            }
        }
    }
}

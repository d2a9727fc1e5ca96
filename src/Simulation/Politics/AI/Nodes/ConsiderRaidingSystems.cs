/*
 * Builds an AI subtree in which an actor weighs raiding populated star systems near its own
 * system. The outer node holds a selector whose first child walks those systems and places each
 * under the "TargetSystem" context key, and whose second child is a success leaf. Each system is
 * handled by a probability node wrapping a raid action. That action's utility multiplies a
 * faction-match term by the target's loot level.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes
{
    using System.Collections.Generic;
    using Telmetra.StarDynasties.Engine.AI.ActionTree;
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.EconomySys;
    using Telmetra.StarDynasties.Engine.ProximitySys;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;

    /// <summary>
    /// The Actor will consider sequentially raiding any systems nearby in their domain.
    /// </summary>
    internal class ConsiderRaidingSystems : ProbabilityNode
    {
        public ConsiderRaidingSystems(Game game)
            : base(game, null)
        {
            // The selector and the per-system iterator get identical LinearMapClamp expressions
            // over the actor's infrastructure level, with bounds 2 and 5 and outputs 1.0 and 0.5.
            // Changing one without the other makes them diverge.
            var select = new SelectorNode(
                this.Game,
                new LinearMapClamp(
                    new InfrastructureLevelCalc(this.Game, "Actor"),
                    2,
                    5,
                    1.0f,
                    0.5f));
            select.AddChildNode(new ConsiderRaidingEachSystem(this.Game));
            // This leaf is added after the raid iterator, so a success outcome is still available
            // once every raid target has been considered.
            select.AddChildNode(new SuccessNode(this.Game, "Considered all raid targets", null));
            this.AddChildNode(select);
        }

        private class ConsiderRaidingEachSystem : ForEachSelectorNode<StarSystem>
        {
            /// <summary>
            /// The base receives the key "TargetSystem", which is how RaidSpecificSystem's factory
            /// and calculations read the current element.
            /// </summary>
            public ConsiderRaidingEachSystem(Game game)
                : base(game, "TargetSystem", new ProbabilityNode(game, new RaidSpecificSystem(game)))
            {
                this.Utility = new LinearMapClamp(
                    new InfrastructureLevelCalc(this.Game, "Actor"),
                    2,
                    5,
                    1.0f,
                    0.5f);
            }

            /// <summary>
            /// Reads the actor's own star system from "Actor" and keeps only the populated entries
            /// of its nearby list, in list order. If none are populated, the result is empty.
            /// </summary>
            protected override IEnumerable<StarSystem> GetElements(Dictionary<string, object> context)
            {
                StarSystem actorSys = context.GetStarSystem("Actor");
                // Filtering into a new list leaves the proximity component's own list untouched.
                var ret = new List<StarSystem>();
                IList<StarSystem> all = actorSys.Get<StarProximity>().NearbySystemList;
                for (int i = 0; i < all.Count; ++i)
                {
                    if (all[i].IsPopulated())
                    {
                        ret.Add(all[i]);
                    }
                }

                return ret;
            }

            protected override void ModifyContext(Dictionary<string, object> context, StarSystem element)
            {
                // Runs for each element. The element's faction leader is stored under
                // "TargetLeader", overwriting the value from the previous element.
                context["TargetLeader"] = element.Faction.GetCurrentLeader();
            }
        }

        private class RaidSpecificSystem : ActionIfPossibleNode
        {
            public RaidSpecificSystem(Game game)
                : base(
                    game,
                    context => new RaidAction(game, context.GetCharacter("Actor"), context.GetStarSystem("TargetSystem")))
            {
                var greedCalc = new GetValueCalc(
                    "Impression From Greed",
                    context =>
                    {
                        // The "Actor" and "TargetSystem" keys are both read as factions here. The
                        // result is 10 only when they compare equal, otherwise 0.
                        if (context.GetFaction("Actor") == context.GetFaction("TargetSystem"))
                        {
                            return 10.0f;
                        }

                        return 0.0f;
                    });
                var weaknessCalc = new GetValueCalc(
                    "Impression from Weaknesses",
                    context =>
                    {
                        StarEconomy econ = context.GetStarSystem("TargetSystem").Get<StarEconomy>();
                        return econ.LootLevel;
                    });
                // Because the greed term is either 0 or 10, the utility is zero unless the
                // factions match. For example, matching factions and a LootLevel of 3 give 10 × 3
                // = 30.
                this.Utility = new Multiply(greedCalc, weaknessCalc);
            }
        }
    }
}

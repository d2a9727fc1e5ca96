/*
 * Decides which factions a character might declare war on. GetElements builds a list of target
 * leaders, and for each one stored under "TargetLeader" a ProbabilityNode runs DeclareSpecificWar.
 * Archons look outward from their league, picking leaders of nearby non-master factions and
 * archons of nearby leagues. Other characters use their own faction's nearby factions. Every
 * candidate must pass the war domain's CanDeclareWar check before entering the list.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI
{
    internal class ConsiderDeclaringWars : ForEachSequenceNode<Character>
    {
        /// <summary>
        /// Fetched once in the constructor and used by the CanDeclareWar filters in GetElements.
        /// </summary>
        private WarDom WarDom;
        public ConsiderDeclaringWars(Game game)
            : base(game, new ConstantValue(1f), "TargetLeader", new ProbabilityNode(game, new DeclareSpecificWar(game)))
        {
            WarDom = Game.Domains.Get<WarDom>();
        }

        protected override System.Collections.Generic.IEnumerable<Character> GetElements(System.Collections.Generic.Dictionary<string, object> context)
        {
            var actor = (Character) context["Actor"];

            // Master factions are left out of the first list. The second list reaches each nearby
            // league's master faction through that league's archon, after checking CanDeclareWar
            // against the master faction.
            if (actor.IsArchon())
            {
                var leagueProx = actor.GetLeague().Get<LeagueProximity>();
                var factionLeaders = leagueProx.NearbyFactionList.Where(
                    f => !f.IsMasterFaction() && WarDom.DeclareWar.CanDeclareWar(actor, f)).Select(f => f.GetCurrentLeader());
                var leagueArchons = leagueProx.NearbyLeagueList.Where(
                    l => WarDom.DeclareWar.CanDeclareWar(actor, l.MasterFaction)).Select(l => l.GetCurrentArchon());
                return factionLeaders.Concat(leagueArchons);
            }
            else
            {
                var otherFactions = actor.GetFaction().Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Where(
                        f => WarDom.DeclareWar.CanDeclareWar(actor, f));

                return otherFactions.Select(f => f.GetCurrentLeader());
            }
        }

        private class DeclareSpecificWar : ActionIfPossibleNode
        {
            public DeclareSpecificWar(Game game)
                : base(game, c => new DeclareWarAction(game, c.GetCharacter("Actor"), c.GetFaction("TargetLeader")))
            {
                // The summed score is raised to the fifth power and turned into a probability by
                // the mean-time-to-happen heuristic with parameters 4 and 250. Greedy, Proud and
                // Brave each map 1 to -0.4 and 0 to 0, so each held trait subtracts 0.4. Mutual
                // approvals map -2, 0 and 2 to -1.5, 0.5 and 4.5, and kinship ramps 0..0.85 onto
                // 0..1. The last term is (0.67 - best nearby system)^10 - 1: it is -1 at 0.67 and
                // 0 at -0.33. Because the power is even, it never drops below -1.
                Utility = new Heuristics.ProbFromMTTH(4f, 250f,
                    new Power(new Sum(
                        new NextDirectVassalPenalty(Game, "Actor")
                        , new ThreePointMapClamp(new AdjSumMutualApprovals(game, "Actor", "TargetLeader"), -2f, 0f, 2f, -1.5f, 0.5f, 4.5f)
                        , new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "TargetLeader", false), 0f, 0.85f, 0f, 1f)
                        , new LinearMap(new HasTrait<Greedy>(game, "Actor"), -1f, 1f, 0.4f, -0.4f)
                        , new LinearMap(new HasTrait<Proud>(game, "Actor"), -1f, 1f, 0.4f, -0.4f)
                        , new LinearMap(new HasTrait<Brave>(game, "Actor"), -1f, 1f, 0.4f, -0.4f)
                        , new LinearMap(
                            new FactorPoliticalComfortHeuristic(game,
                                new AdjMoralStrength(game, new DeclareWarMoralActFactory(game), "Actor", "TargetLeader"), null, null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f),
                            -0.5f, 0f, 0f, -0.5f)

                        , new LinearMap(
                            new FactorPoliticalComfortHeuristic(game,
                                new AdjChargedAgainst(game, "Actor", "TargetLeader"), null, null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f),
                            -0.5f, 0f, -0.35f, 0f)

                        , new PoliticalApprovalHeuristic(game, "Actor", "TargetLeader")
                        , new Sum(-1f, 
                            new Power(
                                new Sum(0.67f
                                    , new Multiply(-1f, 
                                        new PWCBestNearbySystem("TargetLeader")
                                    )
                                )
                                , new ConstantValue(10f)
                            ) 
                        )
                    )
                    , new ConstantValue(5f))
                );
            }
        }
    }
}

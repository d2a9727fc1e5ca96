/*
 * Builds an AI decision tree in which the acting faction weighs making demands of other factions.
 * The outer node lists candidate target factions, and each candidate is gated by a ProbabilityNode
 * whose chance comes from a large utility sum in ConsiderDemandsFromFaction. That node then
 * chooses among demanding one of the target's systems, demanding one of its league vassals,
 * demanding vassalage, demanding surrender, or a low-utility option with no demand. All nodes talk
 * through one context dictionary: "Actor" is read throughout, "TargetFaction" holds the current
 * candidate, and the inner loops add "TargetSystem" or "TargetVassal".
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes
{
    /// <summary>
    ///     Considers possibly making demands of other factions
    /// </summary>
    internal class ConsiderMakingUnjustifiedDemands : ForEachSequenceNode<Faction>
    {
        /// <summary>
        /// The "TargetFaction" string is the context key that every child reads as the candidate,
        /// and each candidate's subtree is wrapped in a ProbabilityNode built around
        /// ConsiderDemandsFromFaction.
        /// </summary>
        public ConsiderMakingUnjustifiedDemands(Game game)
            : base(game, new ConstantValue(1f), "TargetFaction", new ProbabilityNode(game, new ConsiderDemandsFromFaction(game)))
        {
        }

        /// <inheritdoc />
        protected override IEnumerable<Faction> GetElements(Dictionary<string, object> context)
        {
            // This is an iterator, so everything below runs only when the sequence is enumerated,
            // not when GetElements is called.
            Faction actorFaction = context.GetFaction("Actor");
            // No candidates are produced in the same tick that the actor's capital system or its
            // league was modified. A null league timestamp counts as not modified this tick.
            if (actorFaction.CapitalSystem_LastModifiedTime.Tick != Game.Galaxy.CurrentTime.Tick && (actorFaction.League_LastModifiedTime == null || actorFaction.League_LastModifiedTime.Tick != Game.Galaxy.CurrentTime.Tick))
            {
                // Tracks whether the master faction of the actor's own league was already yielded
                // among the nearby factions, so that it is not yielded a second time below.
                bool leagueHasMaster = false;
                // Nearby factions are yielded as they are found; the league check below only runs
                // after this whole list has been walked.
                foreach (Faction faction in actorFaction.Get<FactionPoliticalProximity>().NearbyFactions)
                {
                    // The flag is set only for a master faction that shares the actor's non-null
                    // league; master factions of other leagues are yielded without setting it.
                    if (faction.League != null && faction.League == actorFaction.League && faction.IsMasterFaction())
                    {
                        leagueHasMaster = true;
                    }
                    yield return faction;
                }

                // If the actor is in a league whose master is not nearby, that master is still
                // offered as a target. A faction with no league gets only its nearby list.
                if (!leagueHasMaster && actorFaction.League != null)
                {
                    // A null master adds nothing to the candidates.
                    Faction factionWhoHasLeagueLeader = actorFaction.GetMasterFaction();
                    if (factionWhoHasLeagueLeader != null)
                    {
                        yield return factionWhoHasLeagueLeader;
                    }
                }
            }
        }

        /// <summary>
        ///     Logic to decide to make demands of a particular faction.
        /// </summary>
        /// <seealso cref="Telmetra.StarDynasties.Engine.AI.ActionTree.UtilitySelectorNode" />
        private class ConsiderDemandsFromFaction : UtilitySelectorNode
        {
            /// <summary>
            /// Sets up the per-target gate (Utility) and the ordered list of demand options that
            /// this selector chooses from.
            /// </summary>
            public ConsiderDemandsFromFaction(Game game)
                : base(game)
            {
                // The domains are fetched once here and captured by the condition lambdas further
                // down, so each evaluation does not look them up again.
                ClaimsDom claims = game.Domains.Get<ClaimsDom>();
                CoreDom coreDom = game.Domains.Get<CoreDom>();
                WarDom warDom = game.Domains.Get<WarDom>();
                // Utility is ProbFromMTTH over a sum raised to the fifth power. The sum starts at
                // 1.5. RubberbandCalc maps 0..1 onto 0..0.5. Mutual approvals map -2/0/2 onto
                // -2/0/4. Kinship 0..0.85 maps onto 0..1, clamped. Each of the Greedy, Proud and
                // Brave results maps -1..1 onto 0.3..-0.3. The moral-comfort term is negated.
                // Example: with every term except the base at 0, the result is 1.5^5 ≈ 7.59; a sum
                // of 2 gives 32.
                Utility = new Heuristics.ProbFromMTTH(2, 250, new Power(new Sum
                    (
                        new ConstantValue(1.5f),
                        new LinearMap
                        (
                            new RubberbandCalc(Game, "Actor", true),
                            0, 1,
                            0, .5f
                        ),
                        new ThreePointMapClamp
                        (
                            new AdjSumMutualApprovals(Game, "Actor", "TargetFaction"),
                            -2, 0, 2,
                            -2, 0, 4
                        ),
                        new LinearMapClamp
                        (
                            new AdjKinshipFactor(Game, "Actor", "TargetFaction", false),
                            0, .85f,
                            0, 1
                        ),
                        new LinearMap
                        (
                            new HasTrait<Greedy>(Game, "Actor"),
                            -1, 1,
                            .3f, -.3f
                        ),
                        new LinearMap
                        (
                            new HasTrait<Proud>(Game, "Actor"),
                            -1, 1,
                            .3f, -.3f
                        ),
                        new LinearMap
                        (
                            new HasTrait<Brave>(Game, "Actor"),
                            -1, 1,
                            .3f, -.3f
                        ),
                        new LinearMap
                        (
                            new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, claims.PressClaimDemand.DemandCrime, "Actor", "TargetFaction"), midComfort: 0.2f, maxComfort: 0.6f, impactAtMin: 3, impactAtMid: 1, impactAtMax: 0.25f),
                            -1, 0,
                            0, -1
                        ),
                        new PoliticalApprovalHeuristic(Game, "Actor", "TargetFaction"),
                        new LinearMapClamp
                        (
                            new GetValueCalc
                                ("Years Since Last Demand",
                                 c =>
                                 {
                                     // Feeds the "Years Since Last Demand" term, which maps 0..2
                                     // years onto 1.5..0, clamped. A demand made this year
                                     // therefore adds 1.5, and one made two or more years ago adds
                                     // nothing.
                                     Character actor = c.GetCharacter("Actor");
                                     Faction targetFaction = c.GetFaction("TargetFaction");
                                     return
                                         actor.Get<CharacterActionHistory>()
                                             .GetYearsSince(a =>
                                             {
                                                 // Matches a past surrender or vassalage demand only
                                                 // when it was aimed directly at this target faction.
                                                 DemandSurrenderAction surrenderDemand = a as DemandSurrenderAction;
                                                 if (surrenderDemand != null && surrenderDemand.TargetFaction == targetFaction) return true;
                                                 DemandVassalageAction vassalageDemand = a as DemandVassalageAction;
                                                 if (vassalageDemand != null && vassalageDemand.TargetFaction == targetFaction) return true;
                                                 DemandVassalAction vassalDemand = a as DemandVassalAction;
                                                 // A past vassal demand counts when the vassal's
                                                 // master is currently this target. The master is
                                                 // looked up at evaluation time, not when the demand
                                                 // was made.
                                                 if (vassalDemand != null && vassalDemand.TargetFaction.GetMasterFaction() == targetFaction) return true;
                                                 DemandSystemAction systemDemand = a as DemandSystemAction;
                                                 // A past system demand counts only if the system is
                                                 // owned by this target now. If the system has since
                                                 // changed hands, the old demand no longer counts
                                                 // toward this target.
                                                 if (systemDemand != null && systemDemand.TargetSystem.Faction == targetFaction) return true;
                                                 return false;
                                             });
                                 }),
                            0, 2,
                            1.5f, 0

                        ),
                        new IfElseList
                        (
                            c => coreDom.Traversal.IsMaster(c.GetCharacter("Actor"), c.GetCharacter("TargetFaction")),
                            new Sum
                            (
                                "May lead to ruler or vassal leader rebellion by target character",
                                new ThreePointMapClamp
                                (
                                    new PoliticalApprovalHeuristic(Game, "Actor", "Actor"),
                                    -1, 0, 1,
                                    1, 0, -0.5f
                                ),
                                new ThreePointMapClamp
                                (
                                    new PoliticalApprovalHeuristic(Game, "Actor", "TargetFaction"),
                                    -1, 0, 1,
                                    -0.5f, 0, 1
                                )
                            ),
                            c => coreDom.Traversal.IsMaster(c.GetCharacter("TargetFaction"), c.GetCharacter("Actor")),
                            new Sum
                            (
                                "May lead to ruler or vassal leader rebellion by actor",
                                new ThreePointMapClamp
                                (
                                    new PoliticalApprovalHeuristic(Game, "TargetFaction", "Actor"),
                                    -1, 0, 1,
                                    1, 0, -1
                                ),
                                new ThreePointMapClamp
                                (
                                    new PoliticalApprovalHeuristic(Game, "TargetFaction", "TargetFaction"),
                                    -1, 0, 1,
                                    -1, 0, 1
                                )
                            ),
                            c => warDom.DeclareWar.CanDeclareWar(c.GetCharacter("Actor"), c.GetFaction("TargetFaction"), true),
                            new Sum
                            (
                                "May lead to war",
                                new ThreePointMapClamp
                                (
                                    new CalcPWC(Game,
                                        new DomainMilitaryStrength(Game, "Actor", true, false),
                                        new DomainMilitaryStrength(Game, "TargetFaction", true, false)),
                                    0, .5f, 1,
                                    1, 0, -1
                                ),
                                new ThreePointMapClamp
                                (
                                    new PWCWorstOwnSystemFromTarget("TargetFaction", true),
                                    0, .67f, 1,
                                    0, 0, 3.5f
                                ),
                                new ThreePointMapClamp
                                (
                                    new PWCBestNearbySystem("TargetFaction"),
                                    0, .67f, 1,
                                    3.5f, 0, -.5f
                                )
                            ),
                            c => c.GetFaction("Actor").Get<FactionWars>().IsExplicitlyAtWarWith(c.GetFaction("TargetFaction")),
                            new Sum
                            (
                                "May end the war",
                                new LinearMapClamp
                                (
                                    new CalcPWC
                                        (
                                        Game,
                                        new DomainMilitaryStrength(Game, "Actor", true, false),
                                        new DomainMilitaryStrength(Game, "TargetFaction", true, false)
                                    ),
                                    0, .5f, 1,
                                    0
                                )
                            ),
                            new ConstantValue("No consequence?", 0)
                        )
                    ),
                    new ConstantValue(5)));

                // Candidate options in the order they are added. The nested loops over systems and
                // league vassals come first, then the direct vassalage and surrender demands.
                AddChildNode(new ConsiderSystemsOfFaction(Game));
                AddChildNode(new ConsiderVassalsOfLeague(Game));
                AddChildNode(new ConsiderDemandVassalage(Game));
                AddChildNode(new ConsiderDemandSurrender(Game));
                // A fallback with a constant utility of 0.01 that succeeds without any demand, so
                // the selector still has an option when the others score nothing.
                AddChildNode(new SuccessNode(Game, "No Demands To Be Made", new ConstantValue(.01f)));
            }

            /// <inheritdoc />
            public override LazyText GetName(Dictionary<string, object> context)
            {
                // The label names the current target faction taken from the context.
                return LazyText.Get("Considering making demands from ", context.GetFaction("TargetFaction"));
            }
        }

        /// <summary>
        ///     Considers demands for systems of a target character/faction
        /// </summary>
        private class ConsiderSystemsOfFaction : ForEachUtilitySelectorNode<StarSystem>
        {
            /// <summary>
            /// Loops over the target's eligible systems, storing each one under "TargetSystem" for
            /// the DemandSystem action.
            /// </summary>
            public ConsiderSystemsOfFaction(Game game) :
                base(game, "TargetSystem", new DemandSystem(game))
            {
                // An alternative with a constant utility of 1 that makes no demand. A system
                // demand is chosen over it only when that demand's utility competes with 1.
                AddChildNode(new SuccessNode(Game, "Prefer Not To / Cannot Demand", new ConstantValue(1)));
                // The utility is computed only when at least one eligible system exists. It maps
                // the XonXPlusY value of the actor and target military strengths through
                // 0.6/0.7/0.8 onto 2/1/0.5, clamped at both ends.
                Utility = new IfThenElse(
                    c => GetElements(c).Any(),
                    new ThreePointMapClamp(
                        new XonXPlusY(new DomainMilitaryStrength(Game, "Actor", true, false),
                            new DomainMilitaryStrength(Game, "TargetFaction", true, false)), .6f, .7f, .8f, 2,
                        1, .5f));
            }

            /// <summary>
            /// Candidates are systems near the actor that the target currently owns, excluding the
            /// target's capital.
            /// </summary>
            protected override IEnumerable<StarSystem> GetElements(Dictionary<string, object> context)
            {
                Faction actorFaction = context.GetFaction("Actor");
                Faction targetFaction = context.GetFaction("TargetFaction");
                // Each call rebuilds the query from the current proximity data. The utility check
                // above and the loop itself therefore each filter the list separately.
                return actorFaction.Get<FactionProximity>().NearbySystemList.Where(s => s.Faction == targetFaction && !s.IsCapitalSystem());
            }

            private class DemandSystem : ActionNode
            {
                /// <summary>
                /// The action demands the system stored under "TargetSystem" on behalf of the actor
                /// character.
                /// </summary>
                public DemandSystem(Game game)
                    : base(game, c => new DemandSystemAction(game, c.GetCharacter("Actor"), c.GetStarSystem("TargetSystem")))
                {
                    // The score is the cube of (approval factor × infrastructure factor). Approval
                    // maps -2..-1 onto 0.75..1, clamped. Infrastructure maps 1..10 onto 0..2,
                    // clamped. Example: with approval of -1 or higher and infrastructure 10, the
                    // product is 2 and the score is 8. With approval -2 and infrastructure 10, the
                    // product is 1.5 and the score is about 3.38.
                    Utility = new Cube(new Multiply(
                        new LinearMapClamp(
                            new AdjSumMutualApprovals(Game, "TargetSystem", "Actor"),
                            -2, -1, .75f, 1
                        ),
                        new LinearMapClamp(
                            new InfrastructureLevelCalc(game, "TargetSystem"),
                            1, 10,
                            0, 2
                        )
                        ));
                }
            }
        }

        private class ConsiderVassalsOfLeague : ForEachUtilitySelectorNode<Faction>
        {
            /// <summary>
            /// Loops over the target league's non-master members near the actor, storing each under
            /// "TargetVassal".
            /// </summary>
            public ConsiderVassalsOfLeague(Game game) :
                base(game, "TargetVassal", new DemandVassal(game))
            {
                AddChildNode(new SuccessNode(Game, "Prefer Not To / Cannot Demand", new ConstantValue(1)));
                // The utility is computed only when some eligible vassal exists. The strength
                // value maps 0.6/0.7/0.8 onto 0.5/2/0.5, so it peaks at 2 when the value is 0.7.
                Utility = new IfThenElse(
                    c => GetElements(c).Any(),
                    new ThreePointMapClamp(
                        new XonXPlusY(new DomainMilitaryStrength(Game, "Actor", true, false),
                            new DomainMilitaryStrength(Game, "TargetFaction", true, false)), .6f, .7f, .8f, .5f,
                        2, .5f));
            }

            /// <summary>
            /// The local names are crossed: actorFaction holds the target and targetFaction holds
            /// the actor. The filters below use them as they stand.
            /// </summary>
            protected override IEnumerable<Faction> GetElements(Dictionary<string, object> context)
            {
                Faction actorFaction = context.GetFaction("TargetFaction");

                // Only a target that is a master faction yields any vassals.
                if (!actorFaction.IsMasterFaction()) return Enumerable.Empty<Faction>();

                League league = actorFaction.League;
                Faction targetFaction = context.GetFaction("Actor");
                FactionPoliticalProximity actorFactionProximity = targetFaction.Get<FactionPoliticalProximity>();
                // Returns the league's non-master members that are nearby according to the
                // political proximity of the faction stored under "Actor".
                return league.FactionList
                    .Where(f => !f.IsMasterFaction() && actorFactionProximity.IsNearbyTo(f));
            }

            private class DemandVassal : ActionNode
            {
                /// <summary>
                /// The action targets the faction stored under "TargetVassal", not "TargetFaction".
                /// </summary>
                public DemandVassal(Game game)
                    : base(game, c => new DemandVassalAction(game, c.GetCharacter("Actor"), c.GetFaction("TargetVassal")))
                {
                    // This has the same cubed-product form as DemandSystem. Here the second factor
                    // is the vassal's system count, not the quantity its label names: 1 system
                    // gives 0 and 10 or more give 2. Example: 5.5 systems with full approval gives
                    // a product of 1, so the score is 1.
                    Utility = new Cube(new Multiply(
                        new LinearMapClamp(
                            new AdjSumMutualApprovals(Game, "TargetFaction", "Actor"),
                            -2, -1, .75f, 1
                        ),
                        new LinearMapClamp(
                            new GetValueCalc(
                                "% of Army/Navy",
                                c => c.GetFaction("TargetVassal").SystemList.Count()
                            ),
                            1, 10,
                            0, 2
                        )));
                }
            }
        }

        private class ConsiderDemandVassalage : ActionNode
        {
            /// <summary>
            /// Demands that the target faction become the actor's vassal.
            /// </summary>
            public ConsiderDemandVassalage(Game game)
                : base(game, c => new DemandVassalageAction(game, c.GetCharacter("Actor"), c.GetFaction("TargetFaction")))
            {
                PoliticsDom politicsDom = game.Domains.Get<PoliticsDom>();
                // The utility is computed only when OfferVassalage.CanDemand allows the demand. It
                // multiplies the approval factor by a strength mapping of 0.7/0.8/0.9 onto
                // 0.5/2/0.5, which peaks at 0.8. Example: full approval at 0.8 gives 2.
                Utility = new IfThenElse(
                    c => politicsDom.OfferVassalage.CanDemand(c.GetCharacter("Actor"), c.GetFaction("TargetFaction")),
                    new Multiply(
                        new LinearMapClamp(
                            new AdjSumMutualApprovals(Game, "TargetFaction", "Actor"),
                            -2, -1, .75f, 1
                            ),
                        new ThreePointMapClamp(
                            new XonXPlusY(new DomainMilitaryStrength(Game, "Actor", true, false),
                            new DomainMilitaryStrength(Game, "TargetFaction", true, false)), .7f, .8f, .9f, .5f,
                            2, .5f)));
            }
        }

        private class ConsiderDemandSurrender : ActionNode
        {
            /// <summary>
            /// Demands the target faction's surrender.
            /// </summary>
            public ConsiderDemandSurrender(Game game)
                : base(game, c => new DemandSurrenderAction(game, c.GetCharacter("Actor"), c.GetFaction("TargetFaction")))
            {
                PoliticsDom politicsDom = game.Domains.Get<PoliticsDom>();
                // The utility is computed only when SurrenderFaction.CanDemand allows the demand.
                // The strength mapping is 0.8/0.9/1 onto 0.5/2/2, so it stays at 2 from 0.9
                // upward. Compared with vassalage, this demand needs a stronger advantage to score
                // well.
                Utility = new IfThenElse(
                    c => politicsDom.SurrenderFaction.CanDemand(c.GetCharacter("Actor"), c.GetFaction("TargetFaction")),
                    new Multiply(
                        new LinearMapClamp(
                            new AdjSumMutualApprovals(Game, "TargetFaction", "Actor"),
                            -2, -1, .75f, 1
                            ),
                        new ThreePointMapClamp(
                            new XonXPlusY(new DomainMilitaryStrength(Game, "Actor", true, false),
                            new DomainMilitaryStrength(Game, "TargetFaction", true, false)), .8f, .9f, 1f, .5f,
                            2, 2))
                );
            }
        }
    }
}

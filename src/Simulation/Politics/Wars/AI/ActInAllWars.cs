/*
 * Drives a faction's wartime AI. For every faction the actor's faction is considered at war with,
 * the base stores that faction under "OpposingFaction" and ModifyContext stores the explicit war
 * under "War". A per-war utility selector then weighs doing nothing, attacking a star system,
 * offering peace (optional) and accepting a war demand. Attacks run a nested selector over valid
 * target systems next to a fixed back-off option. All nodes read the same context dictionary, so
 * "Actor" must already resolve to the acting character, house and faction before this tree runs.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI
{
    /// <summary>
    /// Each element returned by GetElements becomes one pass of the ActInSpecificWar child. The
    /// constant 1 gives every war the same outer weight.
    /// </summary>
    internal class ActInAllWars : ForEachUtilitySequenceNode<Faction>
    {
        /// <summary>
        /// Passing canOfferPeace as false leaves the peace-offer child out of every per-war
        /// selector.
        /// </summary>
        public ActInAllWars(Game game, bool canOfferPeace = true)
            : base(game, "OpposingFaction",
                new ConstantValue(1f),
                new ActInSpecificWar(game, canOfferPeace))
        {

        }

        protected override System.Collections.Generic.IEnumerable<Faction> GetElements(System.Collections.Generic.Dictionary<string, object> context)
        {
            var actorFaction = context.GetFaction("Actor");
            var factionWars = actorFaction.Get<FactionWars>();
            var others = factionWars.GetFactionsConsideredAtWarWith();
            return others;
        }

        protected override void ModifyContext(System.Collections.Generic.Dictionary<string, object> context, Faction element)
        {
            var actorFaction = context.GetFaction("Actor");
            var factionWars = actorFaction.Get<FactionWars>();
            // GetExplicitWarWith can return null, and the handlers in LeagueWars check for exactly
            // that, so "War" may be null here. The peace-offer time ramps turn a null war into
            // zero years, which zeroes that option.
            context["War"] = factionWars.GetExplicitWarWith(element);
        }

        internal class ActInSpecificWar : UtilitySelectorNode
        {
            /// <summary>
            /// The selector's own utility is the sum of the squares of the best-nearby-system and
            /// worst-own-system comparisons against the opponent. For example, 0.5 and 0.3 give
            /// 0.25 + 0.09 = 0.34.
            /// </summary>
            public ActInSpecificWar(Game game, bool canOfferPeace)
                :base (game, null)
            {
                // Do Nothing keeps a fixed 0.5 utility, the constant baseline the other options
                // are measured against.
                AddChildNode(new SuccessNode(Game, "Do Nothing", new ConstantValue(0.5f)));
                AddChildNode(new ChooseAndAttackSystem(Game));
                if (canOfferPeace)
                    AddChildNode(new PeaceOffer(Game));

                //add a node to accept a demand as well
                AddChildNode(new ConsiderAcceptingWarDemand(Game));
                //act based on who is stronger near who
                Utility = new Sum(
                    new Square(new PWCBestNearbySystem("OpposingFaction")),
                    new Square(new PWCWorstOwnSystemFromTarget("OpposingFaction", true)));
            }

            public override Text.LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
            {
                return Text.LazyText.Get("Acting in war with ", context.GetFaction("OpposingFaction"));
            }

            /// <summary>
            /// The utility is a product, so any factor that evaluates to zero cancels the whole
            /// peace offer.
            /// </summary>
            private class PeaceOffer : ActionIfPossibleNode
            {
                public PeaceOffer(Game game)
                    : base(game,
                        c => new Actions.OfferPeaceAction(game, c.GetCharacter("Actor"), c.GetFaction("OpposingFaction")))
                {
                    // The clamped maps take an input range and then an output range. Factors, in
                    // order: the square of (1 + vassal penalty); the squared worst-own-system
                    // comparison, scaled from 0..1 up to 0..4; a 1.5 trait multiplier for
                    // Cowardly; a best-nearby term that falls from 1 at 0.5 to 0.25 at 1; and two
                    // ramps reaching full weight after 2.5 years since the last peace offer and
                    // since the war began. A war 1.25 years old gives a war-age factor of 0.5.
                    Utility = new Multiply(1f,
                        new Square(new Sum(1f, new DirectVassalPenalty(Game, "Actor"))),
                        new LinearMapClamp(new Square(new PWCWorstOwnSystemFromTarget("OpposingFaction", true)), 0f, 1f, 0f, 4f),
                        new TraitToMultiplier<Cowardly>(Game, "Actor", 1.5f),
                        new LinearMapClamp(new PWCBestNearbySystem("OpposingFaction"), 0.5f, 1f, 1f, 0.25f),
                        new LinearMapClamp(
                            new GetValueCalc("Years Since Peace Offered",
                                c =>
                                c["War"] == null
                                    ? 0f
                                    : TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - (c["War"] as War).LastPeaceOfferTick)),
                            0f, 2.5f, 0f, 1f),
                        new LinearMapClamp(
                            new GetValueCalc("Years Since War Started",
                                c =>
                                c["War"] == null
                                    ? 0f
                                    : TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - (c["War"] as War).StartedTick)),                                
                            0f, 2.5f, 0f, 1f)
                        );
                }
            }

            /// <summary>
            /// This uses the same strength and Cowardly factors as PeaceOffer, but with a 0.5 base
            /// and no vassal or elapsed-time factors, so its utility does not depend on "War" being
            /// non-null.
            /// </summary>
            private class ConsiderAcceptingWarDemand : ActionIfPossibleNode
            {
                public ConsiderAcceptingWarDemand(Game game)
                    : base(game, c => new Claims.Actions.AcceptWarDemandAction(game, c.GetCharacter("Actor"), c.GetFaction("OpposingFaction")))
                {
                    Utility = new Multiply(0.5f,
                        new LinearMapClamp(new Square(new PWCWorstOwnSystemFromTarget("OpposingFaction", true)), 0f, 1f, 0f, 4f)
                        , new TraitToMultiplier<Cowardly>(Game, "Actor", 1.5f)
                        , new LinearMapClamp(new PWCBestNearbySystem("OpposingFaction"), 0.5f, 1f, 1f, 0.25f)
                        );
                }
            }

            /// <summary>
            /// Runs AttackSystem for each candidate system under the "StarSystem" key. It also
            /// holds a "Back off from attacking" child at a constant utility of 1.
            /// </summary>
            private class ChooseAndAttackSystem : ForEachUtilitySelectorNode<StarSystem>
            {
                /// <summary>
                /// Cached in the constructor so GetElements can reach the attack-target rules on
                /// every call.
                /// </summary>
                private readonly WarDom WarDom;

                public ChooseAndAttackSystem(Game game)
                    : base(game, "StarSystem", new AttackSystem(game))
                {
                    WarDom = Game.Domains.Get<WarDom>();
                    AddChildNode(new SuccessNode(Game, "Back off from attacking", new ConstantValue(1f)));
                    // Attack appetite is a product of four factors. The next vassal penalty is
                    // mapped so 0 gives 1 and 1 gives 0. Brave acts as a 1.5 trait multiplier. A
                    // factor tests whether the non-vassal support-request cost can be paid. Last,
                    // the squared best-nearby-system comparison is scaled from 0..1 up to 0..4.
                    Utility = new Multiply(
                        new LinearMapClamp(new NextDirectVassalPenalty(Game, "Actor"), 0f, 1f, 1f, 0f)
                        , new TraitToMultiplier<Brave>(Game, "Actor", 1.5f)
                        , new CanPayCost(DrawSupport.AttackerAskSupportNonVassalCost)
                        , new LinearMapClamp(new Square(new PWCBestNearbySystem("OpposingFaction")), 0f, 1f, 0f, 4f)
                        );
                }

                protected override System.Collections.Generic.IEnumerable<StarSystem> GetElements(System.Collections.Generic.Dictionary<string, object> context)
                {
                    var attFaction = context.GetFaction("Actor");
                    var defFaction = context.GetFaction("OpposingFaction");
                    // Candidate systems come from the attack rules for this attacker and defender
                    // pair.
                    return WarDom.AttackOnSystem.AppendValidAttackTargets(attFaction, defFaction);
                }

                private class AttackSystem : ActionIfPossibleNode
                {
                    public AttackSystem(Game game)
                        : base(game,
                            c => new Actions.AttackSystemAction(game, c.GetCharacter("Actor"), c.GetStarSystem("StarSystem")))
                    {
                        // Captured by the utility lambda below, which needs master-house checks at
                        // evaluation time.
                        var coreDom = Game.Domains.Get<Simulation.Core.CoreDom>();

                        // An unjustified annexation maps 1 to 0.8, trimming the attack by a fifth.
                        // Action points are ramped so 1 or fewer gives 0, 10 or more gives 1, and
                        // 5.5 gives 0.5. A Greedy actor maps to 2, against 0.5 without the trait.
                        Utility = new Multiply(
                            new LinearMapClamp(new GetValueCalc("Just?", c =>
                                Morality.UnjustifiedAnnexationCrime.IsUnjustified(
                                    c.GetCharacter("Actor"), c.GetStarSystem("StarSystem"),
                                    c.GetFaction("Actor"), c.GetFaction("StarSystem")) ? 1f : 0f), 0f, 1f, 1f, 0.8f)
                            , new CanPayCost(Actions.AttackSystemAction.FixedCost), new LinearMapClamp(
                                new GetValueCalc("ActionPoints",
                                    c => c.GetCharacter("Actor").ActionPoints),
                                    1f, 10f, 0f, 1f),
                            new LinearMapClamp(new GetValueCalc("Last Support Attempt Normalized",
                                 c =>
                                     {
                                         // Measures how recently the actor's fleets joined in this
                                         // system's upcoming attack were called to arms, as a
                                         // value in 0..1.
                                         var actor = c.GetHouse("Actor");
                                         var otherFaction = c.GetFaction("Actor");
                                         var system = c.GetStarSystem("StarSystem");
                                         // A master faction's attack is read from its league's
                                         // combat map, and any other faction's from its own
                                         // faction map.
                                         Combat.Components.CombatMap combatMap = otherFaction.IsMasterFaction()
                                         ? (Combat.Components.CombatMap)otherFaction.League.Get<Combat.Components.LeagueCombatMap>()
                                         : otherFaction.Get<Combat.Components.FactionCombatMap>();
                                         var upcomingAttack = combatMap.GetAttack(system);
                                         var otherFleets = upcomingAttack.FleetHouses;

                                         // Only fleets of houses the actor is master of count.
                                         // Each house's normalized time since its last call to
                                         // arms is clamped to 0..1 and then averaged, so 0.2 and
                                         // 1.4 give (0.2 + 1) / 2 = 0.6. With no such fleets the
                                         // value is 1, which keeps this factor at full weight.
                                         var sameFactionFleets = otherFleets.Where(h => coreDom.Traversal.IsMaster(actor, h));
                                         if (sameFactionFleets.Any())
                                             return (float)sameFactionFleets.Average(h => Math.Max(0f, Math.Min(1f, h.Get<Combat.Components.HouseCombat>().TimeSinceLastCallToArmsNormalized())));
                                         else
                                             return 1f;
                                     }),
                                    0f, 1f, 0f, 1f)
                            , new LinearMapClamp(new HasTrait<Greedy>(Game, "Actor"), 0f, 1f, 0.5f, 2f)
                            );
                    }
                }
            }
        }
    }
}

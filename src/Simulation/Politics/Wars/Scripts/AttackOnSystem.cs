/*
 * Resolves one faction's attack on another faction's star system. CanAttackSystem and
 * AppendValidAttackTargets answer whether a system may be attacked and which systems qualify,
 * using war state and proximity. Do records the war action, opens a header update and calls
 * DefendSystem inside it, so every update raised during the combat falls within that header.
 * DefendSystem sets up a CombatContext and passes it to CombatDom; the context carries the moral
 * act factories and the SurpriseLost callback. A win is handed to SystemConquered; a loss may
 * raise a failure update.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts {
    /// <summary>
    /// Holds the domain services, the conquest follow-up and the moral act factories needed for an
    /// attack, all resolved once in the constructor from the Game's domains.
    /// </summary>
    internal class AttackOnSystem {
        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly WarDom WarDom;
        private readonly CombatDom CombatDom;
        private readonly CoreDom CoreDom;

        /// <summary>
        /// Runs the aftermath when the attacker wins, called from DefendSystem with the attacker's
        /// allies and both leaders.
        /// </summary>
        public readonly SystemConquered SystemConquered;

        /// <summary>
        /// These four factories are assigned onto the CombatContext in DefendSystem as the nice and
        /// nasty outcomes for assisting or refusing to assist the attack or the defense.
        /// </summary>
        public readonly MoralActFactory WarRefuseAssistAttackCrime;
        public readonly MoralActFactory WarAssistAttackFavour;
        public readonly MoralActFactory WarRefuseAssistDefenseCrime;
        public readonly MoralActFactory WarAssistDefenseFavour;

        /// <summary>
        /// Two calculation trees, the second being OneMinusX of a copy of the first. When the first
        /// yields w, the second yields 1 - w; for a capital system w is the constant 1, so the pair
        /// is 1 and 0.
        /// </summary>
        private readonly List<ICalculationNode> DefendDecisionWeightList;

        public AttackOnSystem(Game game) {
            Game = game;
            EmotionDom = Game.Domains.Get<EmotionDom>();

            WarDom = Game.Domains.Get<WarDom>();

            CombatDom = Game.Domains.Get<CombatDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            SystemConquered = new SystemConquered(Game);

            WarRefuseAssistAttackCrime = new SimpleMoralActFactory(
                Game,
                "Politics.War.RefuseAssistAttackCrime",
                MoralActType.Crime,
                -3
            );

            WarAssistAttackFavour = new SimpleMoralActFactory(
                Game,
                "Politics.War.AssistAttackFavour",
                MoralActType.Favour,
                new MoralRuleFactory(
                    Game,
                    "Politics.War.AssistAttackFavourMoralRule",
                    2
                )
            );

            // Both defense factories also take a KinshipMoralRuleFactory, while the attack
            // factories do not.
            WarRefuseAssistDefenseCrime = new SimpleMoralActFactory(
                Game,
                "Politics.War.RefuseAssistDefenseCrime",
                MoralActType.Crime,
                -4,
                new KinshipMoralRuleFactory(Game, -4)
            );

            WarAssistDefenseFavour = new SimpleMoralActFactory(
                Game,
                "Politics.War.AssistDefenseFavour",
                MoralActType.Favour,
                new MoralRuleFactory(
                    Game,
                    "Politics.War.AssistDefenseFavourMoralRule",
                    3
                ),
                new KinshipMoralRuleFactory(Game, -3)
            );

            // The first tree checks whether the system in the "StarSystem" entry is a capital. If
            // it is not, the tree sums two parts: a TanOfSum node fed three times PWCSystemDefense
            // and the constant -1.5, scaled by 0.25, and a LinearMapClamp of the Brave trait check
            // on "Actor" with the bounds -1, 1, 0.57 and 0.77. Clamp keeps that sum within 0 to 1.
            DefendDecisionWeightList = new List<ICalculationNode> {
                new IfThenElse(
                    dic => dic.GetStarSystem("StarSystem").IsCapitalSystem(),
                    new ConstantValue("Capital System", 1f),
                    new Clamp(
                        0,
                        1,
                        new Sum(
                            new Multiply(
                                new TanOfSum(
                                    new Multiply(
                                        3f,
                                        new PWCSystemDefense("AttackingFaction", "StarSystem")
                                    ),
                                    new ConstantValue(-1.5f)
                                ),
                                new ConstantValue(0.25f)
                            ),
                            new LinearMapClamp(
                                new HasTrait<Brave>(Game, "Actor"),
                                -1,
                                1,
                                0.57f,
                                0.77f
                            )
                        )
                    )
                ),

                new OneMinusX(
                    new IfThenElse(
                        dic => dic.GetStarSystem("StarSystem").IsCapitalSystem(),
                        new ConstantValue("Capital System", 1f),
                        new Clamp(
                            0,
                            1,
                            new Sum(
                                new Multiply(
                                    new TanOfSum(
                                        new Multiply(
                                            3f,
                                            new PWCSystemDefense("AttackingFaction", "StarSystem")
                                        ),
                                        new ConstantValue(-1.5f)
                                    ),
                                    new ConstantValue(0.25f)
                                ),
                                new LinearMapClamp(
                                    new HasTrait<Brave>(Game, "Actor"),
                                    -1,
                                    1,
                                    0.57f,
                                    0.77f
                                )
                            )
                        )
                    )
                )
            };
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins. InvalidHide covers cases
        /// that should not be offered at all; InvalidShow covers cases offered with a reason.
        /// invalidReason may be null, hence the conditional appends.
        /// </summary>
        internal VisibleValidity CanAttackSystem(Character actor, StarSystem starSystem, LazyText invalidReason) {
            if (actor == null || starSystem == null || starSystem.Faction == null) {
                return VisibleValidity.InvalidHide;
            }

            // Only a current leader may order an attack, and a faction cannot attack its own
            // system.
            if (!actor.IsLeader() || !actor.IsCurrent()) {
                return VisibleValidity.InvalidHide;
            }

            Faction actingFaction = actor.GetFaction();
            if (actingFaction == starSystem.Faction) {
                return VisibleValidity.InvalidHide;
            }

            if (!WarDom.AreAtWar(actingFaction, starSystem.Faction)) {
                invalidReason?.Append(actingFaction, " is not at war with ", starSystem.Faction);
                return VisibleValidity.InvalidShow;
            }

            // A master faction's reach is its league's proximity, while any other faction uses its
            // own proximity.
            if (actingFaction.IsMasterFaction()) {
                if (!actingFaction.League.Get<LeagueProximity>().IsNearbyTo(starSystem)) {
                    invalidReason?.Append(starSystem, " is not accessible from ", actingFaction.League);
                    return VisibleValidity.InvalidShow;
                }
            } else if (!actingFaction.Get<FactionProximity>().IsNearbyTo(starSystem)) {
                invalidReason?.Append(
                    starSystem,
                    " is not accessible from ",
                    actor.GetFaction()
                );
                return VisibleValidity.InvalidShow;
            }

            // Needs at least one personnel member of the actor's house who can be assigned to this
            // system.
            if (!CombatDom.AssignPersonnel.CanAssignAnyPersonnel(starSystem, actor.House)) {
                invalidReason?.Append(actor.House, " has no military personnel available to lead an attack on ", starSystem);
                return VisibleValidity.InvalidShow;
            }

            // Targets owned by the player's faction or inside the player's league stay hidden
            // until the tutorial unlocks CanWarOrAttackPC. This check comes last, so every other
            // failure still shows its own result first.
            if (starSystem.Faction.IsPlayerFaction()
                || (starSystem.GetLeague() != null && starSystem.GetLeague().IsPlayerLeague())) {
                if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.CanWarOrAttackPC)) {
                    return VisibleValidity.InvalidHide;
                }
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Adds qualifying systems to targetList and returns it; when none is passed, a pooled list
        /// with capacity 4 is taken. Nothing is added when the attacker does not count as being at
        /// war with the target. Systems are drawn from the same proximity source as
        /// CanAttackSystem: the league's for a master attacker, otherwise the faction's own.
        /// </summary>
        public IList<StarSystem> AppendValidAttackTargets(Faction attackingFaction, Faction targetFaction, IList<StarSystem> targetList = null) {
            targetList = targetList ?? PooledList<StarSystem>.Get(4);
            if (!attackingFaction.Get<FactionWars>().IsConsideredAtWarWith(targetFaction)) {
                return targetList;
            }

            var targetIsMaster = targetFaction.IsMasterFaction();
            var targetLeague = targetFaction.League;
            IList<StarSystem> usingList;
            if (attackingFaction.IsMasterFaction()) {
                usingList = attackingFaction.League.Get<LeagueProximity>().NearbySystemList;
            } else {
                usingList = attackingFaction.Get<FactionProximity>().NearbySystemList;
            }

            // A system qualifies if the target faction owns it. When the target is a master
            // faction, any system in its league also qualifies, so attacking a league master opens
            // the systems of its whole league.
            foreach (var system in usingList) {
                if (system.Faction == targetFaction) {
                    targetList.Add(system);
                } else if (targetIsMaster && system.GetLeague() == targetLeague) {
                    targetList.Add(system);
                }
            }
            return targetList;
        }

        /// <summary>
        /// Expects the system to have an owning faction and both factions to have a current leader.
        /// </summary>
        public void Do(Faction attackingFaction, StarSystem starSystem) {
            var attackingLeader = attackingFaction.GetCurrentLeader();
            var defendingFaction = starSystem.Faction;
            var defendingLeague = defendingFaction.League;
            var defendingLeader = defendingFaction.GetCurrentLeader();
            var numSystems = defendingFaction.SystemList.Count();
            // Marks activity on the war between the factions, whether it is an explicit war or an
            // implicit one.
            attackingFaction.Get<FactionWars>().GetExplicitOrImplicitWarWith(starSystem.Faction).ActionOccurred();
            if (attackingLeader.IsPlayerCharacter()) {
                Game.TutorialStateManager.Trigger(TutorialEvent.PCAttackedSystem);
            }

            // The header stays open across DefendSystem, so updates the combat raises are opened
            // while it is still open, and it is closed only afterwards.
            var headerUpdate = Game.Events.OpenUpdate(
                "AttackSystemHeaderUpdate",
                ContextWhileOpen.DoesntProvideContext,
                StoryAbstraction.TightDependent
            );
            headerUpdate.SetLocation(starSystem, "StarSystem");

            DefendSystem(attackingFaction, starSystem);

            Game.Events.CloseUpdate(headerUpdate);
        }

        /// <summary>
        /// The defending leader is read before combat, so a conquest reports the leader who held
        /// the system when the attack began.
        /// </summary>
        private void DefendSystem(Faction attackingFaction, StarSystem starSystem) {
            var attackingLeader = attackingFaction.GetCurrentLeader();
            var defendingLeader = starSystem.GetCurrentLeader();

            var context = new CombatContext(Game);
            context.AttackingHouse = attackingFaction.GetLeadingHouse();
            context.DefendingHouse = starSystem.Faction.GetLeadingHouse();
            context.StarSystem = starSystem;
            // Lets the defender make a support request without paying for it, and names the update
            // types the combat raises when support is asked for, accepted or refused.
            context.HasDefenderFreeSupportRequest = true;

            context.AskForAttackSupportUpdateName = "War.SupportAttackDecisionUpdate";
            context.AskForDefenseSupportUpdateName = "War.SupportDefenseDecisionUpdate";
            context.AttackSupportAcceptedUpdateName = "War.AcceptedAttackSupportUpdate";
            context.DefenseSupportAcceptedUpdateName = "War.AcceptedDefenseSupportUpdate";
            context.AttackSupportRefusedUpdateName = "War.RefusedAttackSupportUpdate";
            context.DefenseSupportRefusedUpdateName = "War.RefusedDefenseSupportUpdate";

            context.AssistInAttackNice = WarAssistAttackFavour;
            context.AssistInDefenseNice = WarAssistDefenseFavour;
            context.AssistInAttackNasty = WarRefuseAssistAttackCrime;
            context.AssistInDefenseNasty = WarRefuseAssistDefenseCrime;

            // The combat code calls this callback; the closure binds the attacker and the system
            // so SurpriseLost can build its update and emotions later.
            context.SurpriseLost = () => SurpriseLost(attackingFaction, starSystem);

            var result = CombatDom.DoCombat(context);
            // On a win, the attacker's allies from the combat result are passed on to the
            // conquest.
            if (result.WasAttackerWinner) {
                SystemConquered.Do(
                    attackingFaction,
                    starSystem,
                    result.AttackerAllies,
                    attackingLeader,
                    defendingLeader
                );
            } else if (!CoreDom.Traversal.IsMemberOfDomainOf(attackingFaction.GetLeadingHouse(), starSystem)) {
                var update = Game.Events.OpenUpdate(
                    "AttackSystemFailedUpdate",
                    ContextWhileOpen.Normal,
                    StoryAbstraction.TightDependent
                );
                update.SetLocation(starSystem, "StarSystem");
                update.AddRelatedCharacter(attackingLeader, MinimumImportance.High, "AttackingCharacter");
                update.AddRelatedCharacter(defendingLeader, MinimumImportance.High);
                Game.Events.CloseUpdate(update);

                // Called while the header update opened in Do is still open, right after the
                // failure update is closed.
                Game.Events.CopyPresentationFromLastChild();
            }
        }

        /// <summary>
        /// Counts the defender's systems at the time the callback runs and gives the defending
        /// faction's leaders an emotion for which the attacking leader is solely responsible,
        /// weighted by 1.
        /// </summary>
        private void SurpriseLost(Faction attackingFaction, StarSystem starSystem) {
            var attackingLeader = attackingFaction.GetCurrentLeader();
            var defendingFaction = starSystem.Faction;
            var defendingLeague = defendingFaction.League;
            var defendingLeader = defendingFaction.GetCurrentLeader();
            var numSystems = defendingFaction.SystemList.Count();

            var update = Game.Events.OpenUpdate(
                "AttackSystemUpdate",
                ContextWhileOpen.Normal,
                StoryAbstraction.TightDependent
            );
            update.SetLocation(starSystem, "StarSystem");
            update.AddRelatedCharacter(attackingLeader, MinimumImportance.Medium, "AttackingCharacter");
            update.AddRelatedCharacter(defendingLeader, MinimumImportance.Medium);

            // The multiplier compares the current count with one fewer, as if one system were
            // lost; for a defender with 5 systems it is CalculateIntensityMultiplier(5, 4).
            var multiplier = FactionGainedEmotion.CalculateIntensityMultiplier(numSystems, numSystems - 1);
            EmotionDom.AddEventEmotion(
                update,
                "AttackedSystemEmotion",
                defendingFaction.LeaderList,
                ResponsibleParty.Solely(attackingLeader, 1f),
                multiplier
            );

            // A defender inside a league that is not its master also stirs the league master's
            // leaders. Their multiplier uses the league-wide system count and is halved, so with
            // 12 league systems it is 0.5 times CalculateIntensityMultiplier(12, 11).
            if (defendingLeague != null && !defendingFaction.IsMasterFaction()) {
                var systemsInLeague = defendingLeague.GetSystems().Count();
                multiplier = 0.5f * FactionGainedEmotion.CalculateIntensityMultiplier(systemsInLeague, systemsInLeague - 1);
                EmotionDom.AddEventEmotion(
                    update,
                    "AttackedSystemEmotion",
                    defendingLeague.MasterFaction.LeaderList,
                    ResponsibleParty.Solely(attackingLeader, 1f),
                    multiplier
                );
            }

            Game.Events.CloseUpdate(update);
        }
    }
}

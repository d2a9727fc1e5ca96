/*
 * Handles asking a house that is not a vassal to join one side of a combat buildup. Do sends the
 * request through negotiation, and the answer then arrives at AcceptAsk or RefuseAsk. Accepting
 * adds the house to plan.Fleet, as a participant with assigned personnel and a commander or else
 * as a plain member, and records an event update with moral acts and emotions. The accepting
 * head's faction may also go to war with the factions it now acts against. For an attacker with
 * surprise, a player-led fleet gets a hidden update at once, while other fleets hand their
 * updates, and every war declaration in that path, to the buildup's post-surprise queue. Refusing
 * marks the house as already asked.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest;

internal class NonVassalCombatJoinRequest {
    private readonly Game Game;
    private readonly VisibilityDom VisibilityDom;
    private readonly MoralityDom MoralityDom;
    private readonly EmotionDom EmotionDom;
    private readonly CombatDom CombatDom;
    private readonly WarDom WarDom;
    private readonly NegotiationDom NegotiationDom;

    /// <summary>
    /// Supplies the moral act factory for supporting or refusing, and the factions that joining
    /// counts as an act of war against.
    /// </summary>
    private readonly CombatJoinRequestManager JoinRequestManager;

    public NonVassalCombatJoinRequest(Game game, CombatJoinRequestManager manager) {
        Game = game;
        JoinRequestManager = manager;
        VisibilityDom = Game.Domains.Get<VisibilityDom>();
        MoralityDom = Game.Domains.Get<MoralityDom>();
        EmotionDom = Game.Domains.Get<EmotionDom>();
        CombatDom = Game.Domains.Get<CombatDom>();
        WarDom = Game.Domains.Get<WarDom>();
        NegotiationDom = Game.Domains.Get<NegotiationDom>();
    }

    /// <summary>
    /// When an attacker asks a player house, the surprise visibility step runs before the request,
    /// so it takes effect before the negotiation starts. The request goes from the fleet leader to
    /// the current head of the target house.
    /// </summary>
    public void Do(CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse) {
        if (plan.IsAttacker && targetHouse.IsPlayerHouse()) {
            CombatDom.RevisedCombatBuildup.BetraySurprise.PrePlayerInvolvementVisibility(buildup, plan);
        }
        NegotiationDom.MakeRequestOrDemand(
            plan.Fleet.FleetLeader,
            targetHouse.GetCurrentHead(),
            JoinCombatNegotiable.Get(Game, buildup, plan, targetHouse)
        );
    }

    /// <summary>
    /// There are three paths. In a surprise attack led by the player, a hidden update is written
    /// now. In a surprise attack led by anyone else, the update is queued and membership changes
    /// now. Without surprise, a visible update is written now, leaders may declare war, and
    /// membership changes. Wars in both surprise paths are always queued.
    /// </summary>
    public void AcceptAsk(
        CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse, GiveContext context
    ) {
        Character targetCharacter = targetHouse.GetCurrentHead();

        // Outcomes are computed only when the buildup's fleet leader is the player; otherwise null
        // reaches the log calls below. These calls pass true as the last argument, and the calls
        // that trigger moral acts pass false.
        IList<MoralActOutcome> outcomeAdd = null;
        if (buildup.IsPlayerFleetLeader) {
            if (plan.Fleet.CanAddAsParticipant(targetHouse)) {
                outcomeAdd = MoralityDom.GetOutcomes(
                    JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfSupport(
                        targetCharacter, plan, context == GiveContext.Gift, true
                    )
                );
            } else {
                outcomeAdd = MoralityDom.GetOutcomes(
                    JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfSupport(
                        targetCharacter, plan, context == GiveContext.Gift, true
                    )
                );
            }
        }

        // The accepting head, the fleet leader and every ally are made mutually aware before any
        // update names them.
        VisibilityDom.EnsureMutualAwareness(targetCharacter, plan.Fleet.FleetLeader);
        VisibilityDom.EnsureMutualAwareness(targetCharacter, plan.Fleet.AllyList);
        // If the opponent's leader is the player, the player gains awareness of the accepting
        // house's home system.
        if (plan.OpponentFleet.FleetLeader.IsPlayerCharacter()) {
            VisibilityDom.EnsureAwarenessOf(targetHouse.HomeSystem);
        }

        // Computed before the house is added, so the value compares the fleet's ProjectedStrength
        // S with S plus this house's relevant strength T, both set against the opponent's
        // ProjectedStrength. Both emotions use this value as their magnitude.
        float impactAsPWCDelta = CalculateJoinImpactAsPWCDelta(plan, targetHouse);

        if (plan.IsAttacker && plan.HasSurprise) {
            // The player leads this surprise attack, so the update is hidden rather than delayed.
            // Logging here does not check IsPlayerFleetLeader.
            if (plan.Fleet.FleetLeader.IsPlayerCharacter()) {
                EventUpdate u = Game.Events.OpenUpdate(
                    plan.SupportAcceptedUpdateName, ContextWhileOpen.Normal, StoryAbstraction.TightDependent
                );
                u.SetParameter("IgnoreInPlayerCombat", true);
                u.SetLocation(plan.Fleet.Location, nameof(StarSystem));
                u.IsHidden = true;
                u.AddRelatedCharacter(targetCharacter, MinimumImportance.High, "AcceptingCharacter");
                u.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, nameof(Character));
                u.SetParameter("CombatPlan", "");

                MoralityDom.TriggerMoralActs(
                    u,
                    JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfSupport(
                        targetCharacter, plan, context == GiveContext.Gift, false
                    )
                );

                EmotionDom.AddEventEmotion(
                    u, "Combat.AcceptedToAssistEmotion", plan.Fleet.FleetLeader,
                    ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
                );
                EmotionDom.AddEventEmotion(
                    u, "Combat.AcceptedToAssistOpponentEmotion", plan.OpponentFleet.FleetLeader,
                    ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
                );

                // A house that can be a participant gets personnel assigned through FleetHouseData
                // before it is added, and then its commander is set. Any other house is only
                // added, which the log reports as becoming a supporter.
                if (plan.Fleet.CanAddAsParticipant(targetHouse)) {
                    var fleetHouseData = new FleetHouseData(targetCharacter.House, plan.Fleet.FleetLeader);
                    CombatDom.AssignPersonnel.Assign(plan, fleetHouseData);
                    plan.Fleet.Add(fleetHouseData.House);
                    plan.Fleet.SetCommander(fleetHouseData.House, fleetHouseData.Commander);

                    buildup.OnBuildupEventLogged(
                        plan.IsAttacker, true, true, targetHouse.HomeSystem, outcomeAdd,
                        "Combat.BuildupLog.HouseBecomesParticipant", targetCharacter, plan.Fleet.FleetLeader,
                        plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
                    );
                } else {
                    plan.Fleet.Add(targetHouse);

                    buildup.OnBuildupEventLogged(
                        plan.IsAttacker, true, true, targetHouse.HomeSystem, outcomeAdd,
                        "Combat.BuildupLog.HouseBecomesSupporter", targetCharacter, plan.Fleet.FleetLeader,
                        plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
                    );
                }

                // The two extra flags differ from the defaults that the other paths use when they
                // set the plan update.
                CombatDom.SetPlanUpdate(u, plan, MinimumImportance.Highest, true, false);

                Game.Events.CloseUpdate(u);
            } else {
                // Another leader is running a surprise attack, so the update waits for the
                // buildup's post-surprise actions. The impact value is captured now, before the
                // fleet changes.
                buildup.QueuePostSurpriseAction(
                    () => { AcceptAskPostSurpriseUpdate(plan, targetHouse, context, impactAsPWCDelta); }
                );

                // Membership still changes immediately even though the update is deferred, so the
                // fleet's strength includes this house straight away.
                if (plan.Fleet.CanAddAsParticipant(targetHouse)) {
                    var fleetHouseData = new FleetHouseData(targetCharacter.House, plan.Fleet.FleetLeader);
                    CombatDom.AssignPersonnel.Assign(plan, fleetHouseData);
                    plan.Fleet.Add(fleetHouseData.House);
                    plan.Fleet.SetCommander(fleetHouseData.House, fleetHouseData.Commander);

                    if (buildup.IsPlayerFleetLeader) {
                        buildup.OnBuildupEventLogged(
                            plan.IsAttacker, true, true, targetHouse.HomeSystem, outcomeAdd,
                            "Combat.BuildupLog.HouseBecomesParticipant", targetCharacter, plan.Fleet.FleetLeader,
                            plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
                        );
                    }
                } else {
                    plan.Fleet.Add(targetHouse);

                    if (buildup.IsPlayerFleetLeader) {
                        buildup.OnBuildupEventLogged(
                            plan.IsAttacker, true, true, targetHouse.HomeSystem, outcomeAdd,
                            "Combat.BuildupLog.HouseBecomesSupporter", targetCharacter, plan.Fleet.FleetLeader,
                            plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
                        );
                    }
                }
            }

            // In both surprise paths, war declarations wait until after the surprise.
            buildup.QueuePostSurpriseAction(
                () => { AcceptAskPostSurpriseWars(plan, targetHouse); }
            );
        } else {
            // Without surprise, the update is visible, names the enemy leader as well, and uses
            // MinimumTwo importance.
            EventUpdate u = Game.Events.OpenUpdate(
                plan.SupportAcceptedUpdateName, ContextWhileOpen.Normal, StoryAbstraction.TightDependent
            );
            u.SetParameter("IgnoreInPlayerCombat", true);
            u.SetLocation(plan.Fleet.Location, nameof(StarSystem));
            u.AddRelatedCharacter(targetCharacter, MinimumImportance.High, "AcceptingCharacter");
            u.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, nameof(Character));
            u.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High, "EnemyCharacter");
            u.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            u.SetParameter("CombatPlan", "");

            MoralityDom.TriggerMoralActs(
                u,
                JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfSupport(
                    targetCharacter, plan, context == GiveContext.Gift, false
                )
            );

            EmotionDom.AddEventEmotion(
                u, "Combat.AcceptedToAssistEmotion", plan.Fleet.FleetLeader, ResponsibleParty.Solely(targetCharacter),
                impactAsPWCDelta
            );
            EmotionDom.AddEventEmotion(
                u, "Combat.AcceptedToAssistOpponentEmotion", plan.OpponentFleet.FleetLeader,
                ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
            );

            // Only a head who is a leader can pull its faction into war. The asking faction is
            // null unless the fleet-leading house is itself leading.
            if (targetCharacter.IsLeader()) {
                Faction supporterFaction = plan.Fleet.FleetLeadingHouse.IsLeading()
                    ? plan.Fleet.FleetLeadingHouse.GetFaction()
                    : null;
                Faction targetFaction = targetCharacter.GetFaction();

                // Each faction that joining counts as an act of war against goes through
                // SupporterDeclaresWar, with the accepting faction as the supporter.
                foreach (Faction opposingFaction in JoinRequestManager.GetFactionsOnWhichActOfWar(
                             targetCharacter, plan
                         )) {
                    SupporterDeclaresWar(targetFaction, opposingFaction, supporterFaction);
                }
            }

            if (plan.Fleet.CanAddAsParticipant(targetHouse)) {
                var fleetHouseData = new FleetHouseData(targetCharacter.House, plan.Fleet.FleetLeader);
                CombatDom.AssignPersonnel.Assign(plan, fleetHouseData);
                plan.Fleet.Add(fleetHouseData.House);
                plan.Fleet.SetCommander(fleetHouseData.House, fleetHouseData.Commander);

                if (buildup.IsPlayerFleetLeader) {
                    buildup.OnBuildupEventLogged(
                        plan.IsAttacker, true, true, targetHouse.HomeSystem, outcomeAdd,
                        "Combat.BuildupLog.HouseBecomesParticipant", targetCharacter, plan.Fleet.FleetLeader,
                        plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
                    );
                }
            } else {
                plan.Fleet.Add(targetHouse);

                if (buildup.IsPlayerFleetLeader) {
                    buildup.OnBuildupEventLogged(
                        plan.IsAttacker, true, true, targetHouse.HomeSystem, outcomeAdd,
                        "Combat.BuildupLog.HouseBecomesSupporter", targetCharacter, plan.Fleet.FleetLeader,
                        plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
                    );
                }
            }

            // Called without the extra flags used in the player-led surprise path.
            CombatDom.SetPlanUpdate(u, plan, MinimumImportance.Highest);

            Game.Events.CloseUpdate(u);
        }
    }

    /// <summary>
    /// Runs from the post-surprise queue. The player-led case already wrote its update at accept
    /// time, so it is skipped here. The head is read again when the action runs, so it is whoever
    /// leads the house at that moment.
    /// </summary>
    private void AcceptAskPostSurpriseUpdate(
        CombatPlanForSide plan, House targetHouse, GiveContext context, float impactAsPWCDelta
    ) {
        if (!plan.Fleet.FleetLeader.IsPlayerCharacter()) {
            Character targetCharacter = targetHouse.GetCurrentHead();

            EventUpdate u = Game.Events.OpenUpdate(
                plan.SupportAcceptedUpdateName, ContextWhileOpen.Normal, StoryAbstraction.TightDependent
            );
            u.SetParameter("IgnoreInPlayerCombat", true);
            u.SetLocation(plan.Fleet.Location, nameof(StarSystem));
            u.AddRelatedCharacter(targetCharacter, MinimumImportance.High, "AcceptingCharacter");
            u.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, nameof(Character));
            u.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High, "EnemyCharacter");
            u.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            u.SetParameter("CombatPlan", "");
            MoralityDom.TriggerMoralActs(
                u,
                JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfSupport(
                    targetCharacter, plan, context == GiveContext.Gift, false
                )
            );
            EmotionDom.AddEventEmotion(
                u, "Combat.AcceptedToAssistEmotion", plan.Fleet.FleetLeader, ResponsibleParty.Solely(targetCharacter),
                impactAsPWCDelta
            );
            EmotionDom.AddEventEmotion(
                u, "Combat.AcceptedToAssistOpponentEmotion", plan.OpponentFleet.FleetLeader,
                ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
            );
            CombatDom.SetPlanUpdate(u, plan, MinimumImportance.Highest);
            Game.Events.CloseUpdate(u);
        }
    }

    /// <summary>
    /// The deferred form of the leader war step in AcceptAsk's non-surprise path. The head and
    /// faction are read when the action runs, not when the house accepted.
    /// </summary>
    private void AcceptAskPostSurpriseWars(CombatPlanForSide plan, House targetHouse) {
        Character targetCharacter = targetHouse.GetCurrentHead();

        if (targetCharacter.IsLeader()) {
            Faction supporterFaction = plan.Fleet.FleetLeadingHouse.IsLeading()
                ? plan.Fleet.FleetLeadingHouse.GetFaction()
                : null;
            Faction targetFaction = targetCharacter.GetFaction();

            foreach (Faction opposingFaction in JoinRequestManager.GetFactionsOnWhichActOfWar(
                         targetCharacter, plan
                     )) {
                SupporterDeclaresWar(targetFaction, opposingFaction, supporterFaction);
            }
        }
    }

    /// <summary>
    /// The house goes on AlreadyAskedList before anything else, so it is recorded as asked on every
    /// refusal path.
    /// </summary>
    public void RefuseAsk(CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse) {
        Character targetCharacter = targetHouse.GetCurrentHead();

        plan.AlreadyAskedList.Add(targetHouse);

        // Measures the strength the fleet misses by this refusal, using the same delta as
        // acceptance.
        float impactAsPWCDelta = CalculateJoinImpactAsPWCDelta(plan, targetHouse);

        // The refusal log entry is written only when the player leads the buildup, and it is
        // written before any event update.
        if (buildup.IsPlayerFleetLeader) {
            IList<MoralActOutcome> outcomeRefuse = MoralityDom.GetOutcomes(
                JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCharacter, plan)
            );

            buildup.OnBuildupEventLogged(
                plan.IsAttacker, true, false, targetHouse.HomeSystem, outcomeRefuse, "Combat.BuildupLog.RefuseAsk",
                targetCharacter, plan.Fleet.FleetLeader
            );
        }

        // This mirrors acceptance. A player-led surprise attack writes a hidden update now, and
        // any other surprise attacker queues its update.
        if (plan.IsAttacker && plan.HasSurprise) {
            if (plan.Fleet.FleetLeader.IsPlayerCharacter()) {
                EventUpdate u = Game.Events.OpenUpdate(
                    plan.SupportRefusedUpdateName, ContextWhileOpen.Normal, StoryAbstraction.TightDependent
                );
                u.SetParameter("IgnoreInPlayerCombat", true);
                u.SetLocation(targetCharacter.Location, null);
                u.IsHidden = true;
                u.AddRelatedCharacter(targetCharacter, MinimumImportance.High, "RefusingCharacter");
                u.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "AskingCharacter");
                u.SetParameter("EnemyCharacter", plan.OpponentFleet.FleetLeader);
                u.SetParameter("StarSystem", plan.Fleet.Location);
                MoralityDom.TriggerMoralActs(
                    u,
                    JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCharacter, plan)
                );
                EmotionDom.AddEventEmotion(
                    u, "Combat.RefusedToAssistEmotion", plan.Fleet.FleetLeader,
                    ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
                );
                EmotionDom.AddEventEmotion(
                    u, "Combat.RefusedToAssistOpponentEmotion", plan.OpponentFleet.FleetLeader,
                    ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
                );
                Game.Events.CloseUpdate(u);
            } else {
                buildup.QueuePostSurpriseAction(
                    () => { RefuseAskPostSurpriseUpdate(plan, targetHouse, impactAsPWCDelta); }
                );
            }
        } else {
            // The enemy leader is named in the update if any refusal moral act has a nonzero
            // strength, or if that leader already knows the refusing head.
            bool itMattersToEnemy = false;
            IList<MoralAct> moralActs =
                JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCharacter, plan);

            for (int i = 0; i < moralActs.Count; i++) {
                if (moralActs[i].Strength != 0) {
                    itMattersToEnemy = true;
                    break;
                }
            }

            EventUpdate u = Game.Events.OpenUpdate(
                plan.SupportRefusedUpdateName, ContextWhileOpen.Normal, StoryAbstraction.TightDependent
            );
            u.SetParameter("IgnoreInPlayerCombat", true);
            u.SetLocation(targetCharacter.Location, null);
            u.AddRelatedCharacter(targetCharacter, MinimumImportance.High, "RefusingCharacter");
            u.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "AskingCharacter");
            if (itMattersToEnemy || plan.OpponentFleet.FleetLeader.IsAwareOf(targetCharacter)) {
                u.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High);
            }

            // If the refusing head or the asking fleet leader is the player, Maximum importance is
            // used; otherwise MinimumTwo is used.
            u.ImportanceAlgorithm = targetCharacter.IsPlayerCharacter() || plan.Fleet.FleetLeader.IsPlayerCharacter()
                ? UpdateImportanceAlgo.Maximum
                : UpdateImportanceAlgo.MinimumTwo;

            u.SetParameter("EnemyCharacter", plan.OpponentFleet.FleetLeader);
            u.SetParameter("StarSystem", plan.Fleet.Location);
            // Triggers the same moral act list that was checked above, without building it a
            // second time.
            MoralityDom.TriggerMoralActs(u, moralActs);
            EmotionDom.AddEventEmotion(
                u, "Combat.RefusedToAssistEmotion", plan.Fleet.FleetLeader, ResponsibleParty.Solely(targetCharacter),
                impactAsPWCDelta
            );
            EmotionDom.AddEventEmotion(
                u, "Combat.RefusedToAssistOpponentEmotion", plan.OpponentFleet.FleetLeader,
                ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
            );
            Game.Events.CloseUpdate(u);
        }
    }

    /// <summary>
    /// Deferred refusal update. It is skipped for a player-led fleet, whose update was written at
    /// once, and it always uses MinimumTwo importance.
    /// </summary>
    private void RefuseAskPostSurpriseUpdate(CombatPlanForSide plan, House targetHouse, float impactAsPWCDelta) {
        if (!plan.Fleet.FleetLeader.IsPlayerCharacter()) {
            Character targetCharacter = targetHouse.GetCurrentHead();
            bool itMattersToEnemy = false;
            IList<MoralAct> moralActs =
                JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCharacter, plan);

            for (int i = 0; i < moralActs.Count; i++) {
                if (moralActs[i].Strength != 0) {
                    itMattersToEnemy = true;
                    break;
                }
            }

            EventUpdate u = Game.Events.OpenUpdate(
                plan.SupportRefusedUpdateName, ContextWhileOpen.Normal, StoryAbstraction.TightDependent
            );
            u.SetParameter("IgnoreInPlayerCombat", true);
            u.SetLocation(targetCharacter.Location, null);
            u.AddRelatedCharacter(targetCharacter, MinimumImportance.High, "RefusingCharacter");
            u.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "AskingCharacter");
            if (itMattersToEnemy || plan.OpponentFleet.FleetLeader.IsAwareOf(targetCharacter)) {
                u.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High);
            }

            u.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            u.SetParameter("EnemyCharacter", plan.OpponentFleet.FleetLeader);
            u.SetParameter("StarSystem", plan.Fleet.Location);
            MoralityDom.TriggerMoralActs(u, moralActs);
            EmotionDom.AddEventEmotion(
                u, "Combat.RefusedToAssistEmotion", plan.Fleet.FleetLeader, ResponsibleParty.Solely(targetCharacter),
                impactAsPWCDelta
            );
            EmotionDom.AddEventEmotion(
                u, "Combat.RefusedToAssistOpponentEmotion", plan.OpponentFleet.FleetLeader,
                ResponsibleParty.Solely(targetCharacter), impactAsPWCDelta
            );
            Game.Events.CloseUpdate(u);
        }
    }

    /// <summary>
    /// Declares war only when the two factions are not already at war and a declaration is allowed.
    /// Otherwise, an explicit war between them, if one exists, is marked as having seen an action.
    /// If neither case applies, nothing happens.
    /// </summary>
    private void SupporterDeclaresWar(Faction supportingFaction, Faction targetFaction, Faction askingFaction) {
        if (!WarDom.AreAtWar(supportingFaction, targetFaction) &&
            WarDom.DeclareWar.CanDeclareWar(supportingFaction, targetFaction, false)) {
            // The edge is set just before the declaration so that the story event it opens is
            // linked as LeakyDependent.
            Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
            WarDom.DeclareWar.Do(supportingFaction, targetFaction, factionInSupportOf: askingFaction);
        } else {
            // Finds the first explicit war in which the opposing faction is the target; null means
            // there is no such war.
            War explicitWar = supportingFaction.Get<FactionWars>().ExplicitWars
                .FirstOrDefault(w => w.GetOpposingFaction(supportingFaction) == targetFaction);

            if (explicitWar != null) {
                explicitWar.ActionOccurred();
            }
        }
    }

    /// <summary>
    /// The result is the change in win probability from adding the house. It uses the strength the
    /// fleet's relevant strength gives for the house's home system, and the projected strengths of
    /// both fleets.
    /// </summary>
    private float CalculateJoinImpactAsPWCDelta(CombatPlanForSide plan, House targetHouse) {
        FleetStrength targetFleetStrength = plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem);
        FleetStrength originalFleetStrength = plan.Fleet.ProjectedStrength;

        return CombatResolution.CombatPrediction.CalcPWCDelta(
            originalFleetStrength, originalFleetStrength + targetFleetStrength, plan.OpponentFleet.ProjectedStrength
        );
    }
}

/*
 * Runs the scripted side of the tutorial. It subscribes to the state manager's EventTriggered in
 * its constructor, and for most events it performs a game change wrapped in a named DebugAction
 * through Game.Debug.Do. It also computes some tutorial data entities on demand when the state
 * manager has none stored. Each scripted method walks nearby systems, nearby factions or house
 * members in list order and acts on the first or best-scoring match. It records the chosen entity
 * through SetTutorialData, which ignores null. The state manager creates this object in its own
 * initialization and passes itself in.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.RevisedTutorial
{
    internal class TutorialScripting
    {
        private Game Game;

        public TutorialScripting(Game game, TutorialStateManager stateManager)
        {
            this.Game = game;

            stateManager.EventTriggered += TutorialStateManager_EventTriggered;
        }

        /// <summary>
        /// Called by TutorialStateManager.GetTutorialData when a key has no stored entity. Only
        /// PlanAttackTarget and RandomKnownLeader are computed here; any other key returns false,
        /// so the lookup yields null. A true result means the entity was stored, which the caller
        /// relies on when it indexes the dictionary right after.
        /// </summary>
        internal bool TrySet(TutorialDataKey key)
        {
            if (key == TutorialDataKey.PlanAttackTarget)
                return SetPlanAttackTarget();

            if (key == TutorialDataKey.RandomKnownLeader)
                return SetRandomKnownLeader();

            return false;
        }

        /// <summary>
        /// Events not listed in the switch are ignored. PregnancyEvent and the PCAttackedSystem
        /// branch run directly rather than inside an outer DebugAction.
        /// </summary>
        private void TutorialStateManager_EventTriggered(TutorialEvent tutEvent) 
        {
            switch (tutEvent)
            {
                case TutorialEvent.GeneratePregnancyEvent:
                    PregnancyEvent();
                    break;
                case TutorialEvent.GenerateChangeAllegianceEvent:
                    Game.Debug.Do(new DebugAction("Tutorial Change Allegiance", ChangeAllegianceEvent));
                    break;
                case TutorialEvent.GenerateChargeEvent:
                    Game.Debug.Do(new DebugAction("Tutorial Charge", ChargeEvent));
                    break;
                case TutorialEvent.PCAttackedSystem:
                    // Runs only while CombatBuildupLaunch is still locked. Raising AP uses
                    // Math.Max, so 3 AP becomes 10 while 14 AP stays 14.
                    if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.CombatBuildupLaunch))
                    {
                        // guarantee AP for launching a tutorial battle
                        Game.PlayerCharacter.SetActionPoints(Math.Max(10, Game.PlayerCharacter.ActionPoints));

                        // pick a target for ruler candidacy that the player has a claim on
                        SetRulerCandidateWithClaim();
                    }
                    break;
                case TutorialEvent.GenerateVisitorToPC:
                    Game.Debug.Do(new DebugAction("Tutorial Visitor", VisitorToPCEvent));
                    break;
                case TutorialEvent.GenerateColonyCollapse:
                    Game.Debug.Do(new DebugAction("Tutorial Colony Collapse", ColonyCollapseEvent));
                    break;
                case TutorialEvent.GenerateIllicitRomanceDiscovery:
                    Game.Debug.Do(new DebugAction("Tutorial Illicit Romance Secret", IllicitRomanceDiscovery));
                    break;
                case TutorialEvent.GenerateIllnessEvent:
                    Game.Debug.Do(new DebugAction("Tutorial Illness", IllnessEvent));
                    break;
                case TutorialEvent.Guarantee5AP:
                    Game.Debug.Do(new DebugAction("+5AP", Guarantee5AP));
                    break;
            }
        }

        // identify target system for battle
        private bool SetPlanAttackTarget()
        {
            IProximityChecker proximityChecker;
            CombatMap combatMap;
            Faction faction = Game.PlayerCharacter.GetFaction();
            // A master faction takes its proximity checker and combat map from its league; any
            // other faction takes them from itself. The same choice recurs in the visitor and
            // colony collapse events.
            if (faction.IsMasterFaction())
            {
                proximityChecker = faction.League.Get<IProximityChecker>();
                combatMap = faction.League.Get<CombatMap>();
            }
            else
            {
                proximityChecker = faction.Get<IProximityChecker>();
                combatMap = faction.Get<CombatMap>();
            }

            // identify a good battle to go after - iterate over all nearby systems to find the one with the highest ratio of our combat strength to theirs, not to exceed 50%
            StarSystem bestTarget = null;
            // Starting at -1 lets the first eligible system win even at a low value. For example,
            // PWC values 0.2, 0.45 and 0.6 give 0.45, since 0.6 fails the below-0.5 test; on a tie
            // the earlier system is kept because the comparison is strict.
            float highestAttack = -1f;
            for (int i = 0; i < proximityChecker.NearbySystemList.Count; i++)
            {
                if (proximityChecker.NearbySystemList[i].IsPopulated())
                {
                    // Systems in the player's own league are skipped, and a system whose faction
                    // has no league always passes.
                    if (proximityChecker.NearbySystemList[i].Faction.League == null || proximityChecker.NearbySystemList[i].Faction.League != faction.League)
                    {
                        float systemAttack = combatMap.GetAttack(proximityChecker.NearbySystemList[i]).PWC;
                        // update best target if system attack is below 50%, and has higher attack than the current best target
                        if (systemAttack < 0.5f && systemAttack > highestAttack)
                        {
                            bestTarget = proximityChecker.NearbySystemList[i];
                            highestAttack = systemAttack;
                        }
                    }
                }
            }

            // When no system qualified, bestTarget is null, SetTutorialData stores nothing, and
            // the false return makes GetTutorialData return null.
            Game.TutorialStateManager.SetTutorialData(TutorialDataKey.PlanAttackTarget, bestTarget);
            return bestTarget != null;
        }

        // to identify a known leader character for Show Relations section
        private bool SetRandomKnownLeader()
        {
            // Takes the first known character, in list order, who is current, a leader and alive;
            // nothing is stored when none matches.
            for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++)
            {
                Character character = Game.PlayerCharacter.KnownCharacterList[i];
                if (character.IsCurrent() && character.IsLeader() && character.IsAlive())
                {
                    Game.TutorialStateManager.SetTutorialData(TutorialDataKey.RandomKnownLeader, character);
                    return true;
                }
            }
            return false;
        }

        private void PregnancyEvent() 
        {
            Character mother = Game.PlayerCharacter;
            Character father = Game.Domains.Get<PersonalDom>().GetSpouse(mother);
            // Only the Male value triggers the swap, which puts the spouse in the mother role and
            // the player character in the father role.
            if (mother.Sex == BiologicalSex.Male)
            {
                mother = father;
                father = Game.PlayerCharacter;
            }

            // The handler calls PregnancyEvent directly, so the pregnancy itself is started inside
            // its own inner DebugAction labelled Internal.
            Game.Debug.Do(new DebugAction("Internal", () =>
            {
                mother.Get<ChildrenSys.PregnancyComponent>().StartPregnancy(mother, father);
            }));
        }

        private void ChangeAllegianceEvent() 
        {
            RelationshipsDom relationshipsDom = Game.Domains.Get<RelationshipsDom>();
            NegotiationDom negotiationDom = Game.Domains.Get<NegotiationDom>();
            FactionProximity proximity = Game.PlayerHouse.GetFaction().Get<FactionProximity>();

            // Uses the faction of the player's house rather than the player character's faction.
            // Only the first independent system whose ruler has negative approval of its leader
            // gets a negotiation; the break stops the scan after that one.
            for (int i = 0; i < proximity.NearbySystemList.Count; i++)
            {
                StarSystem system = proximity.NearbySystemList[i];
                if (system.Faction.IsIndependentFaction() &&
                    relationshipsDom.GetApprovalTowards(system.GetCurrentRuler(), system.GetCurrentLeader()) < 0)
                {
                    ChangeAllegianceNegotiable negotiable = ChangeAllegianceNegotiable.Get(Game, system.GetCurrentRuler(), Game.PlayerCharacter, NegotiableType.Offer);
                    negotiationDom.RespondToRequest(system.GetCurrentRuler(), Game.PlayerCharacter, negotiable, false);
                    break;
                }
            }
        }

        private void ChargeEvent() 
        {
            ChargingDom chargingDom = Game.Domains.Get<ChargingDom>();
            Faction currentFaction = Game.PlayerCharacter.GetFaction();
            FactionProximity factionProximity = currentFaction.Get<FactionProximity>();
            // Tries each ruler of the player's systems against each nearby faction leader, in list
            // order, and acts on the first Valid pair only.
            for (int i = 0; i < currentFaction.SystemList.Count; i++)
            {
                Character ruler = currentFaction.SystemList[i].GetCurrentRuler();
                for (int j = 0; j < factionProximity.NearbyFactionList.Count; j++)
                {
                    Character leader = factionProximity.NearbyFactionList[j].GetCurrentLeader();
                    if (chargingDom.CanRequestJusticeAgainst(ruler, leader) == VisibleValidity.Valid)
                    {
                        // The combat system is looked up before Charge is called, and that lookup
                        // throws when the leader's faction has no system in the player house's
                        // nearby list, so the charge is then not made.
                        Game.TutorialStateManager.SetTutorialData(TutorialDataKey.CombatSystem, this.IdentifyTargetSystemForCombatSection(leader.GetFaction()));
                        Game.TutorialStateManager.SetTutorialData(TutorialDataKey.CombatFirstVassalToCall, ruler.GetHomeSystem());

                        chargingDom.Charge(ruler, leader);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first system in the player house's nearby list that belongs to the given
        /// faction, and throws InvalidOperationException when there is none.
        /// </summary>
        private StarSystem IdentifyTargetSystemForCombatSection(Faction nearbyFaction)
        {
            // identify a nearby system that belongs to a faction with which the player is at armed conflict, to use as the target of tutorial combat
            FactionProximity playerFactionProx = Game.PlayerHouse.GetFaction().Get<FactionProximity>();
            for (int i = 0; i < playerFactionProx.NearbySystemList.Count; i++)
            {
                if (playerFactionProx.NearbySystemList[i].Faction == nearbyFaction)
                {
                    return playerFactionProx.NearbySystemList[i];
                }
            }

            throw new InvalidOperationException();
        }

        private void SetRulerCandidateWithClaim()
        {
            // TrySet does not compute CombatSystem, so this finds a view only after ChargeEvent
            // has stored one; the as-cast turns a missing or non-system view into null, and then
            // nothing is stored.
            StarSystemView systemView = Game.TutorialStateManager.GetTutorialData(TutorialDataKey.CombatSystem) as StarSystemView;
            if (systemView != null)
            {
                // identify a person with potential claim on the system
                StarSystemClaims starSysClaims = systemView.StarSystem.Get<StarSystemClaims>();
                foreach (RulingClaim claim in starSysClaims.RulingClaims)
                {
                    // Takes the first strong ruling claim whose claimant is a head but not already
                    // a ruler.
                    if (claim.Strength == Engine.Claims.ClaimStrength.Strong && claim.Claimant.IsHead() && !claim.Claimant.IsRuler())
                    {
                        Game.TutorialStateManager.SetTutorialData(TutorialDataKey.RulerCandidateWithClaim, claim.Claimant);
                        break;
                    }
                }
            }
        }

        private void VisitorToPCEvent() 
        {
            DiplomacyDom diplomacyDom = Game.Domains.Get<DiplomacyDom>();
            AssignmentDom assignments = Game.Domains.Get<AssignmentDom>();
            Faction faction = Game.PlayerCharacter.GetFaction();
            IProximityChecker proximityChecker = faction.IsMasterFaction() ? faction.League.Get<IProximityChecker>() : faction.Get<IProximityChecker>();
            for (int i = 0; i < proximityChecker.NearbyFactionList.Count; i++)
            {
                // Same league filter as SetPlanAttackTarget: factions in the player's league are
                // skipped, and factions without a league pass.
                if (proximityChecker.NearbyFactionList[i].League == null || proximityChecker.NearbyFactionList[i].League != faction.League)
                {
                    House house = proximityChecker.NearbyFactionList[i].GetLeadingHouse();
                    // One assignment is built per faction and reused while testing each living
                    // member of its leading house. The first member that passes all three checks
                    // becomes the assignee, is set to Moving and is sent; then the method returns
                    // after recording the visitor.
                    ImproveRelationsAssignment imporveRelationsAssignment = ImproveRelationsAssignment.Get(Game, diplomacyDom.ImproveRelationsFactory, proximityChecker.NearbyFactionList[i].GetLeadingHouse(), Game.PlayerCharacter);
                    for (int j = 0; j < house.LivingMemberList.Count; j++)
                    {
                        if (assignments.CanBeAssigned(house.LivingMemberList[j]) && imporveRelationsAssignment.CanBeAssignee(house.LivingMemberList[j]) && imporveRelationsAssignment.CanMove(house.LivingMemberList[j]))
                        {
                            imporveRelationsAssignment.SetAssignee(house.LivingMemberList[j]);
                            imporveRelationsAssignment.SetAssigneeLocation(AssigneeLocation.Moving);
                            imporveRelationsAssignment.Do();

                            Game.TutorialStateManager.SetTutorialData(TutorialDataKey.Visitor, house.LivingMemberList[j]);
                            return;
                        }
                    }
                }
            }
        }

        private void ColonyCollapseEvent() 
        {
            EconomyDom economyDom = Game.Domains.Get<EconomyDom>();
            StarSystem systemToCollapse = null;
            // Starting at int.MaxValue makes the first eligible system a candidate. Because the
            // comparison is strict, ties keep the earlier system: infrastructure levels 3, 1, 1
            // select the second system.
            int lowestInfra = int.MaxValue;
            Faction faction = Game.PlayerCharacter.GetFaction();
            IProximityChecker proximityChecker = faction.IsMasterFaction() ? faction.League.Get<IProximityChecker>() : faction.Get<IProximityChecker>();
            for (int i = 0; i < proximityChecker.NearbySystemList.Count; i++)
            {
                if (proximityChecker.NearbySystemList[i].IsPopulated())
                {
                    // This filter reads the system's own GetLeague(), while the other scans
                    // compare Faction.League.
                    if (proximityChecker.NearbySystemList[i].GetLeague() == null ||
                        proximityChecker.NearbySystemList[i].GetLeague() != faction.League)
                    {
                        int infraLevel = proximityChecker.NearbySystemList[i].Get<EconomySys.StarEconomy>().InfrastructureLevel;
                        if (infraLevel < lowestInfra)
                        {
                            lowestInfra = infraLevel;
                            systemToCollapse = proximityChecker.NearbySystemList[i];
                        }
                    }
                }
            }

            // When no system qualified, systemToCollapse is null and SetTutorialData stores
            // nothing.
            Game.TutorialStateManager.SetTutorialData(TutorialDataKey.CollapsedColony, systemToCollapse);
            economyDom.CollapseEventLogic.Collapse(systemToCollapse);
        }

        private void IllicitRomanceDiscovery()
        {
            // find a vassal with an unknown illicit secret and learn it
            for (int i = 0; i < Game.PlayerHouse.LivingMemberList.Count; i++)
            {
                // The player character is skipped. The first illicit romance of any other living
                // member that the player is not yet aware of is revealed, and the method returns
                // after that single reveal.
                if (!Game.PlayerHouse.LivingMemberList[i].IsPlayerCharacter())
                {
                    RomanceSys.CharacterRomance romance = Game.PlayerHouse.LivingMemberList[i].Get<RomanceSys.CharacterRomance>();
                    for (int j = 0; j < romance.IllicitRomanceList.Count; j++)
                    {
                        if (!romance.IllicitRomanceList[j].AwareCharacterList.Contains(Game.PlayerCharacter))
                        {
                            romance.IllicitRomanceList[j].BecomeAware(Game.PlayerCharacter);
                            return;
                        }
                    }
                }
            }
        }

        private void IllnessEvent()
        {
            // determine a family member who is not the PC
            // if there are no such family members, we'll abort this event
            for (int i = 0; i < Game.PlayerHouse.LivingMemberList.Count; i++)
            {
                Character member = Game.PlayerHouse.LivingMemberList[i];
                // Only the first living member in list order who is not the player character
                // becomes ill; with no such member, nothing happens.
                if (!member.IsPlayerCharacter())
                {
                    // bring the member to ill status
                    member.Get<HealthSys.CharacterHealth>().BecomeIll(null, null);
                    return;
                }
            }
        }

        private void Guarantee5AP()
        {
            // guarantee the player has at least 5AP
            Game.PlayerCharacter.SetActionPoints(Math.Max(Game.PlayerCharacter.ActionPoints, 5));
        }
    }
}

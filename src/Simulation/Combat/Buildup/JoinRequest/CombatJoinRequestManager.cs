/*
 * Lets one side of a combat buildup bring another house into its fleet, and describes that option
 * in the UI. GetJoinText builds the button label and tooltip for a star system's ruling house. Its
 * CALL or ASK label is coloured by GetExpectedResponse, which uses either the call-to-arms
 * decision logic or a negotiation prediction. Request carries the action out: it charges
 * attackers, turns an existing member into a participant or routes to the call-to-arms or
 * non-vassal request, informs the betray-surprise logic, and penalises late defenders.
 * GetFactionsOnWhichActOfWar lists the factions a supporting leader would have to declare war on.
 */
using System;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest
{
    internal class CombatJoinRequestManager
    {
        /// <summary>
        /// Only the attacking side's fleet leader pays this, and only when asking a house other
        /// than the fleet's own leading house; CanRequest and Request both check it against the
        /// fleet leader.
        /// </summary>
        public static readonly Cost RequestCost = new Cost(1, 0);
        
        private readonly Game Game;
        private readonly CombatDom CombatDom;
        private readonly CoreDom CoreDom;
        private readonly VisibilityDom VisibilityDom;
        private readonly NegotiationDom NegotiationDom;

        public readonly JoinCombatMoralActFactory JoinCombatMoralActFactory;
        public readonly NonVassalCombatJoinRequest NonVassalCombatJoinRequest;

        private readonly CallToArmsRequest CallToArmsRequest;
        /// <summary>
        /// Added per house in Request, with a negative factor, to defenders who join after the
        /// attacker has launched and are not fighting at their home system.
        /// </summary>
        public readonly SimpleFleetStrengthModifier LateReinforcementModifier;

        public CombatJoinRequestManager(Game game)
        {
            Game = game;
            CombatDom = Game.Domains.Get<CombatDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
            // The helpers are built after the domain fields are set, and each one receives this
            // manager while its constructor is still running.
            CallToArmsRequest = new CallToArmsRequest(Game, this);
            NonVassalCombatJoinRequest = new NonVassalCombatJoinRequest(Game, this);
            JoinCombatMoralActFactory = new JoinCombatMoralActFactory(Game, this);
            LateReinforcementModifier = new SimpleFleetStrengthModifier(Game, -0.35f,
                "Combat.LateReinforcementModifier");
        }

        /// <summary>
        /// Writes the label into text and the explanation into tooltip. It throws if the location
        /// has no ruling house or the fleet cannot add that house. The label is JOIN when the
        /// target is the fleet's own leading house, CALL when it is a direct-master member, and ASK
        /// otherwise.
        /// </summary>
        public void GetJoinText(
            CombatBuildupController buildup,
            CombatPlanForSide plan,
            StarSystem location,
            LazyText text,
            LazyText tooltip
        )
        {
            var targetHouse = location.RulingHouse;
            if(targetHouse == null)
                throw new InvalidOperationException(location.ToStringSafe() + " does not have a ruling house");
            if(!plan.Fleet.CanAdd(targetHouse))
                throw new InvalidOperationException(targetHouse.ToStringSafe() + " cannot be added to " + plan.Fleet.FleetLeadingHouse + "'s fleet");
            var targetCharacter = targetHouse.GetCurrentHead();
            if(targetHouse == null)
                throw new InvalidOperationException(targetHouse.ToStringSafe() + " does not have a current head");

            // JOIN
            if (plan.Fleet.FleetLeadingHouse == targetHouse) {
                text.AppendInColor(ColorLibrary.Positive, "JOIN");
                tooltip.Append("Add your house's military to the fleet");
            // CALL or ASK
            } else {
                // The pooled buffer collects the prediction reasoning from GetExpectedResponse and
                // is appended last, so the consequences come before the prediction in the tooltip.
                using(var d = LazyText.Get()) {
                    var expectedResponse = GetExpectedResponse(buildup, plan, targetHouse, d);
                    
                    // Accept maps to positive, Refuse to negative, and any other outcome to the
                    // neutral colour.
                    var color = expectedResponse == ExpectedResponseOutcome.Accept ? ColorLibrary.Positive
                        : expectedResponse == ExpectedResponseOutcome.Refuse ? ColorLibrary.Negative
                        : ColorLibrary.NeutralValue;
                    
                    if (plan.Fleet.IsDirectMasterMember(targetHouse)) {
                        text.AppendInColor(color, Cost.APIconElement, "CALL");
                        tooltip.Append(Cost.APIconElement, ": Call ", targetHouse, " to arms");
                        tooltip.Append(Environment.NewLine);
                        tooltip.Append(Environment.NewLine + "You can do so because ");
                        // Names the reason for the obligation: either the fleet's leading house is
                        // the target's master, or the target's master is already supporting the
                        // fleet and is named here.
                        if(CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, targetHouse))
                            tooltip.Append("you are their master. ");
                        else
                            tooltip.Append("their master, ", CoreDom.Traversal.GetMaster(targetCharacter),", is supporting your fleet. ");
                        tooltip.Append("They have an obligation to answer the call.");
                        tooltip.Append(Environment.NewLine);
                    } else {
                        text.AppendInColor(color, Cost.APIconElement, "ASK");
                        tooltip.Append(Cost.APIconElement, ": Ask ", targetHouse, " to support you in battle");
                        tooltip.Append(Environment.NewLine);
                    }
                    
                    // An existing member already supports the fleet, so the tooltip lists what it
                    // already provides and notes that acceptance adds only its military force. A
                    // non-member gets the full list of effects that acceptance would bring.
                    if (plan.Fleet.IsMember(targetHouse)) {
                        tooltip.Append(Environment.NewLine, targetCharacter, " is already supporting you in this battle:");
                        if (WillGrantAccessThroughDomainIfMember(targetHouse, plan.Fleet))
                            tooltip.Append(Environment.NewLine, " - <indent=4em>Granting the fleet access through ", targetHouse.GetDomain(), "</indent>");
                        if (targetHouse.IsLeading())
                            tooltip.Append(Environment.NewLine, " - <indent=4em>Obliging the vassals of ", targetHouse.GetDomain(), " that are within range to support your fleet</indent>");
                        tooltip.Append(Environment.NewLine + "If they accept your request, the military force of ", targetHouse, " will also be added to your fleet.");
                    } else {
                        tooltip.Append(Environment.NewLine + "If they accept your request:");
                        if (plan.Fleet.CanAddAsParticipant(targetHouse))
                            tooltip.Append(Environment.NewLine + " - <indent=4em>The military force of ", targetHouse, " will be added to your fleet</indent>");
                        if (WillGrantAccessThroughDomainIfMember(targetHouse, plan.Fleet))
                            tooltip.Append(Environment.NewLine, " - <indent=4em>The fleet will be granted access through ", targetHouse.GetDomain(), "</indent>");
                        if (targetHouse.IsLeading())
                            tooltip.Append(Environment.NewLine, " - <indent=4em>Any vassals of ", targetHouse.GetDomain(), " within range will be obliged to support your fleet</indent>");
                    }
                    
                    // For CALL the prediction stays on the same line as the heading; for ASK it
                    // starts on a new line.
                    if (plan.Fleet.IsDirectMasterMember(targetHouse))
                        tooltip.Append(Environment.NewLine + Environment.NewLine + "We think they: ");
                    else
                        tooltip.Append(Environment.NewLine + Environment.NewLine + "We think they:" + Environment.NewLine);
                    tooltip.Append(d);
                }
            }
        }
        
        /// <summary>
        /// Defenders can always request. Attackers can request only if their fleet leader can pay
        /// RequestCost, whichever house is targeted.
        /// </summary>
        public bool CanRequest(CombatPlanForSide plan)
        {
            if(plan.IsAttacker)
                //pay the operating cost
                return RequestCost.CanPay(plan.Fleet.FleetLeader);
            return true;
        }

        
        /// <summary>
        /// Payment happens after the CanAdd check and before any fleet or visibility change, so a
        /// leader who cannot pay gets an exception before anything has been altered.
        /// </summary>
        public void Request(
            CombatBuildupController buildup,
            CombatPlanForSide plan,
            House targetHouse
        )
        {
            if(!plan.Fleet.CanAdd(targetHouse))
                throw new InvalidOperationException(targetHouse.ToStringSafe() + " cannot be added to " + plan.Fleet.FleetLeadingHouse + "'s fleet");
            
            if (plan.IsAttacker && targetHouse != plan.Fleet.FleetLeadingHouse)
            {
                if (!RequestCost.CanPay(plan.Fleet.FleetLeader))
                    throw new InvalidOperationException(plan.Fleet.FleetLeader + " cannot pay for the request");

                RequestCost.Pay(plan.Fleet.FleetLeader);
            }
            
            var targetCharacter = targetHouse.GetCurrentHead();
            // A house that is already a member is promoted directly. Any other house goes through
            // a request whose result decides whether it joins.
            if (plan.Fleet.IsMember(targetHouse)) {
                MemberBecomesParticipant(buildup, plan, targetHouse);
                // surprise
                CombatDom.RevisedCombatBuildup.BetraySurprise.HouseBecomesParticipant(buildup, plan, targetHouse);
            }
            else {
                // Both fleet leaders become aware of the target's head. If the target is the
                // player's house, the fleet's location is also revealed to the player.
                VisibilityDom.EnsureAwarenessOf(targetCharacter, plan.Fleet.FleetLeader);
                VisibilityDom.EnsureAwarenessOf(targetCharacter, plan.OpponentFleet.FleetLeader);
                if(targetHouse.IsPlayerHouse())
                    VisibilityDom.EnsureAwarenessOf(plan.Fleet.Location);
                
                if (plan.Fleet.IsDirectMasterMember(targetHouse))
                    CallToArmsRequest.Do(
                        buildup,
                        plan,
                        targetHouse
                    );
                else
                    NonVassalCombatJoinRequest.Do(
                        buildup,
                        plan,
                        targetHouse
                    );
                // surprise
                CombatDom.RevisedCombatBuildup.BetraySurprise.HouseRequested(buildup, plan, targetHouse);
            }
            
            //defenders who have already committed to launch can still join, but lose a bit of strength
            if (
                !plan.IsAttacker
                && buildup.HasAttackerLaunched
                && plan.Fleet.IsParticipant(targetHouse)
                && targetHouse.HomeSystem != plan.CombatContext.StarSystem
            ) {
                // Checked after the request has run, because only houses that actually became
                // participants get the modifier. For example, a defender whose home system differs
                // from the combat system and who joins after the attacker launched is penalised.
                plan.Fleet.AddModifier(LateReinforcementModifier, targetHouse);
            }
        }
        
        /// <summary>
        /// The fleet's own leading house is simply added. Any other member first gets participant
        /// data from AssignPersonnel, and its commander is set after the house is added. Both paths
        /// then log the event with the strength calculated at the house's home system.
        /// </summary>
        private void MemberBecomesParticipant(
            CombatBuildupController buildup,
            CombatPlanForSide plan,
            House targetHouse
        )
        {
            if (plan.Fleet.FleetLeadingHouse != targetHouse) {
                //if a member, we need to fill in participant data
                if(targetHouse.IsPlayerHouse()) {
                    // Only a player house gets this high-importance update; it is tied to the
                    // player character and flagged to be ignored in player combat.
                    var update = CombatDom.CreatePlanUpdate(
                        "Combat.MemberBecomesSupporterUpdate",
                        plan,
                        MinimumImportance.Highest
                    );
                    update.AddRelatedCharacter(Game.PlayerCharacter, MinimumImportance.PlayerOnly);
                    update.SetParameter("IgnoreInPlayerCombat", true);
                    Game.Events.CloseUpdate(update);
                }
                var participantInfo = new FleetHouseData(targetHouse, plan.Fleet.FleetLeader);
                CombatDom.AssignPersonnel.Assign(plan, participantInfo);
                plan.Fleet.Add(targetHouse);
                plan.Fleet.SetCommander(targetHouse, participantInfo.Commander);
            } else {
                plan.Fleet.Add(targetHouse);
            }
            buildup.OnBuildupEventLogged(
                plan.IsAttacker,
                true,
                true,
                targetHouse.HomeSystem,
                "Combat.BuildupLog.MemberBecomesParticipant",
                targetHouse.GetCurrentHead(),
                plan.Fleet.FleetLeader,
                plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem)
            );
        }
        
        
        //Gets all of the factions on which you would need to declare war
        public PooledList<Faction> GetFactionsOnWhichActOfWar(Character currentSupportingLeader, CombatPlanForSide plan)
        {
            // The list is pooled and goes to the caller. It stays empty unless the supporting
            // character is a leader whose house is not a direct-master member of the fleet.
            var factions = PooledList<Faction>.Get(157);
            // if it is a member, and a member gets asked, no need to declare war
            // (because they gain favour from accepting, which means they all accept)
            if (currentSupportingLeader.IsLeader() && !plan.Fleet.IsDirectMasterMember(currentSupportingLeader.House))
            {
                // The opponent's faction is added when the opponent fleet leader is a leader. It
                // is also added when that leader is a ruler facing an attack, provided our fleet
                // leader is neither that faction's current leader nor in the fleet's ally list.
                var ourEnemy = plan.OpponentFleet.FleetLeader.GetFaction();
                var declaringWarOnOurEnemy = false;
                // if the character's faction is the same as the enemy's, they're not to declare war on themselves
                if (currentSupportingLeader.GetFaction() != ourEnemy)
                {
                    // certain cases only require the opponent fleet leader (usually a faction)
                    // certain cases also require each member of the opponent's fleet
                    if (plan.OpponentFleet.FleetLeader.IsLeader() || (plan.OpponentFleet.FleetLeader.IsRuler()
                        && plan.IsAttacker && plan.Fleet.FleetLeader != ourEnemy.GetCurrentLeader()
                        && !plan.Fleet.AllyList.Contains(ourEnemy.GetCurrentLeader())))
                    {
                        declaringWarOnOurEnemy = true;
                        factions.Add(ourEnemy);
                    }
                }
                

                // Each leading house in the opponent fleet adds its faction, except when that
                // faction was already added as the enemy faction or the house is a direct-master
                // member of the opponent fleet.
                for (var i = 0; i < plan.OpponentFleet.MemberHouseList.Count; i++)
                {
                    var house = plan.OpponentFleet.MemberHouseList[i];
                    if(!house.IsLeading())
                        continue;
                    var houseFaction = house.GetFaction();
                    if (houseFaction == ourEnemy && declaringWarOnOurEnemy)
                        continue;
                    if (!plan.OpponentFleet.IsDirectMasterMember(house))
                        factions.Add(houseFaction);
                }
            }
            return factions;
        }
        
        
        
        /// <summary>
        /// Valid only for player-led fleets and throws otherwise. The own house is always predicted
        /// to accept, and a direct-master member uses the call-to-arms decision. Any other house is
        /// predicted through the player request negotiation, with the attacker-surprise flag passed
        /// in, followed by a breakdown of the factors.
        /// </summary>
        private ExpectedResponseOutcome GetExpectedResponse(CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse, LazyText text)
        {
            if (!plan.Fleet.FleetLeadingHouse.IsPlayerHouse())
                throw new InvalidOperationException("Method valid only for player fleets");
            if (plan.Fleet.FleetLeadingHouse == targetHouse)
            {
                return ExpectedResponseOutcome.Accept;
            }
            if (plan.Fleet.IsDirectMasterMember(targetHouse))
            {
                var decision = CallToArmsRequest.GetJoinDecisionLogic(plan, targetHouse);
                text.Append(decision);
                return decision.Prediction;
            }
            
            using(var negotiable = JoinCombatNegotiable.Get(Game, buildup, plan, targetHouse)) {
                var prediction = NegotiationDom.PlayerRequestOrDemand.Predict(targetHouse.GetCurrentHead(), negotiable, text, buildup.HasAttackerSurprise);
                text.Append(Environment.NewLine + Environment.NewLine + "Factors in their decision;");
                text.Append(Environment.NewLine);
                negotiable.AppendAcceptOutrightValueVisualization(targetHouse.GetCurrentHead(), text, TextContext.Default, false);
                return prediction;
            }
        }
        
        
        /// <summary>
        /// Walks up the master chain until GetMaster returns null, and returns false as soon as any
        /// direct or indirect master is already in the fleet. For example, if house A has master B,
        /// whose master C is a member, the result is false. A house with no master gives true.
        /// </summary>
        private bool WillGrantAccessThroughDomainIfMember(House house, Fleet fleet)
        {
            House host = house;
            while (host != null)
            {
                host = CoreDom.Traversal.GetMaster(host);
                if (host != null && fleet.IsMember(host))
                    return false;
            }
            return true;
        }
        
    }
}

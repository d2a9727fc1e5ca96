/*
 * Picks one combat buildup action for one side. Select builds two parallel pooled lists, one of
 * candidate actions and one of their float utilities. Every helper that adds a candidate appends
 * the action and then its utility, so index i in one list always matches index i in the other.
 * Finishing the buildup is always a candidate; mercenary hiring, join requests and retreat are
 * added only when their gates pass. The candidate with the highest utility is returned.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup {
    internal class BuildupActionSelectionAI {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(BuildupActionSelectionAI));
        // do not commit with this set to true
        private static readonly bool IsTraceDebugEnabled = false;

        /// <summary>
        /// Domain services are resolved once in the constructor, so each selection reads them
        /// without looking them up again.
        /// </summary>
        private readonly Game Game;
        private readonly RelationshipsDom RelationshipsDom;
        private readonly KinshipDom KinshipDom;
        private readonly CombatDom CombatDom;
        private readonly Core.CoreDom CoreDom;
        private readonly MoralityDom MoralityDom;
        
        /// <summary>
        /// Fails fast if any required domain is missing, rather than failing later in the middle of
        /// a selection.
        /// </summary>
        public BuildupActionSelectionAI( Game game ){
            if( game == null ){ throw new ArgumentNullException( "game" ); };
            this.Game = game;
            this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
            if( this.RelationshipsDom == null ){ throw new InvalidOperationException( "Could not find RelationshipsDom" ); }
            this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
            if( this.KinshipDom == null ){ throw new InvalidOperationException( "Could not find KinshipDom" ); }
            this.CombatDom = this.Game.Domains.Get<CombatDom>();
            if( this.CombatDom == null ){ throw new InvalidOperationException( "Could not find CombatDom" ); }
            this.CoreDom = this.Game.Domains.Get<Core.CoreDom>();
            if( this.CoreDom == null ){ throw new InvalidOperationException( "Could not find CoreDom" ); }
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
            if( this.MoralityDom == null ){ throw new InvalidOperationException( "Could not find MoralityDom" ); }
        }

        public BuildupAction Select( CombatPlanForSide plan, IList<House> addableHouseList ){
            if( plan == null ){ throw new ArgumentNullException( "plan" ); }
            if( addableHouseList == null ){ throw new ArgumentNullException( "addableHouseList" ); }
            // Both lists come from a pool and are returned by the using blocks, even when a helper
            // throws. For example, AddJoinRequestAction throws when a system has no ruler.
            using( var actionList = PooledList<BuildupAction>.Get( 115 ) ){
                using( var utilityList = PooledList<float>.Get( 115 ) ){
                    // The order matters for ties. The scan below uses a strict greater-than, so
                    // when utilities are equal the earlier candidate wins. Finishing the buildup
                    // is added first and so wins any tie.
                    AddFinishBuildupAction( plan, actionList, utilityList );
                    // Mercenary options are offered only after the tutorial has unlocked them.
                    if( this.Game.TutorialStateManager.IsUnlocked( TutorialLock.Mercenaries ) ){
                        AddHireMercsActions( plan , actionList, utilityList );
                    }
                    AddJoinRequestActions( plan, addableHouseList , actionList, utilityList );
                    AddRetreatAction( plan, addableHouseList , actionList, utilityList );
                    if( IsTraceDebugEnabled && Log.IsDebugEnabled ){
                        for( int i = 0; i < actionList.Count; ++i ){
                            Log.Debug( "Utility for {" + actionList[i] + "}: " + utilityList[i] );
                        }
                    }
                    BuildupAction selectedAction = null;
                    float selectedUtility = Single.MinValue;
                    // This is an argmax over the parallel lists. If no utility is greater than
                    // Single.MinValue, the result stays null.
                    for( int i = 0; i < actionList.Count; ++i ){
                        if( utilityList[i] > selectedUtility ){
                            selectedAction = actionList[i];
                            selectedUtility = utilityList[i];
                        }
                    }
                    if( IsTraceDebugEnabled && Log.IsDebugEnabled ){
                        Log.Debug( "AI Selected Action: {" + selectedAction + "}" );
                    }
                    // No need to release action/utility pools after return; this try-with block takes care of it
                    return selectedAction;
                }
            }
        }
        
        private void AddFinishBuildupAction( CombatPlanForSide plan, PooledList<BuildupAction> actionList, PooledList<float> utilityList ){
            actionList.Add( BuildupAction.Get( BuildupActionType.FinishBuildup, null, 0 ) );
            // The utility of finishing is derived from the estimated probability of winning with
            // the current projected strengths, passed through LinearMapClamp with breakpoints 0,
            // 0.67 and 1 and values 0, 1 and 4.
            float moralDesire = ExtraMath.LinearMapClamp( CombatPrediction.EstimateProbWinCombat( plan.Fleet.ProjectedStrength, plan.OpponentFleet.ProjectedStrength ),
                                                          0f, 0.67f, 1f, 0f, 1f, 4f );
            // Fighting away from the leading house's home system cuts the desire to finish to a
            // quarter.
            moralDesire *= plan.CombatContext.StarSystem == plan.Fleet.FleetLeadingHouse.HomeSystem ? 1f : 0.25f;
            // The Brave factor is 1 + 0.15/0.85 ≈ 1.176, which equals 1/0.85. Cowardly (×0.85) and
            // Brave therefore scale by reciprocal amounts.
            moralDesire *= plan.Fleet.FleetLeader.Get<CharacterTraits>().Is<Cowardly>() ? 0.85f
                         : plan.Fleet.FleetLeader.Get<CharacterTraits>().Is<Brave>() ? 1.0f + (0.15f / 0.85f) : 1f;
            utilityList.Add( moralDesire );
        }

        private void AddHireMercsActions( CombatPlanForSide plan, PooledList<BuildupAction> actionList, PooledList<float> utilityList ){
            // Defenders skip the attacker cost check. An attacker who cannot pay
            // AttackerActionCost gets no mercenary options at all.
            if( !plan.IsAttacker || MercenaryHire.AttackerActionCost.CanPay( plan.Fleet.FleetLeader )){
                // Offers tiers of 1, 2, 4 and 8 units, stopping at the first tier the leader
                // cannot afford. If 4 units are affordable but 8 are not, three actions are added.
                if( !MercenaryHire.UnitCost.CanPay( plan.Fleet.FleetLeader )){ return; }
                AddHireMercsAction( plan, 1, actionList, utilityList );
                if( !(MercenaryHire.UnitCost*2).CanPay( plan.Fleet.FleetLeader )){ return; }
                AddHireMercsAction( plan, 2, actionList, utilityList );
                if( !(MercenaryHire.UnitCost*4).CanPay( plan.Fleet.FleetLeader )){ return; }
                AddHireMercsAction( plan, 4, actionList, utilityList );
                if( !(MercenaryHire.UnitCost*8).CanPay( plan.Fleet.FleetLeader )){ return; }
                AddHireMercsAction( plan, 8, actionList, utilityList );
            }
        }

        /// <summary>
        /// Scores one mercenary tier by how much the hired strength changes the predicted win
        /// outcome.
        /// </summary>
        private void AddHireMercsAction( CombatPlanForSide plan , int numUnits, PooledList<BuildupAction> actionList, PooledList<float> utilityList ){
            actionList.Add( BuildupAction.Get( BuildupActionType.HireMercs, null, numUnits ) );
            // Converts the raw strength of numUnits mercenary units into the strength this fleet
            // would actually gain from them.
            var deltaStrength = plan.Fleet.CalculateEffectiveMercenaryStrength( MercenaryHire.UnitStrength * numUnits );
            // Divide by two; assume the mercs are not all traveling at Light Speed this lifetime
            float desire = ExtraMath.LinearMapClamp( CombatPrediction.CalcPWCDelta( plan.Fleet.ProjectedStrength, plan.Fleet.ProjectedStrength + deltaStrength,
                                                                                    plan.OpponentFleet.ProjectedStrength ) / 2f , 
                                                     0f, 0.2f, 1f, 0f, 1f, 2f);
            utilityList.Add( desire );
        }

        /// <summary>
        /// When JoinRequest.CanRequest fails, no house is offered. Otherwise every addable house
        /// yields one candidate, aimed at its home system.
        /// </summary>
        private void AddJoinRequestActions( CombatPlanForSide plan, IList<House> addableHouseList, PooledList<BuildupAction> actionList, PooledList<float> utilityList ){
            if( this.CombatDom.RevisedCombatBuildup.JoinRequest.CanRequest( plan ) ){
                for( int i = 0; i < addableHouseList.Count; ++i ){
                    AddJoinRequestAction( plan, addableHouseList[i].HomeSystem, actionList, utilityList );
                }
            }
        }

        /// <summary>
        /// Scores asking the ruler of a system to join. The score is a base from the change in win
        /// prediction, multiplied by factors for relationships, kinship, hierarchy and the moral
        /// cost of the answer.
        /// </summary>
        private void AddJoinRequestAction( CombatPlanForSide plan, StarSystem location, PooledList<BuildupAction> actionList, PooledList<float> utilityList ){
            var character = location.GetCurrentRuler();
            // Throws before anything is appended, so the parallel lists never get out of step.
            if( character == null ){ throw new InvalidOperationException( location.ToString() + " has no current ruler") ;}
            actionList.Add( BuildupAction.Get( BuildupActionType.JoinRequest, location, 0 ) );
            // The strength gained is the part of this fleet's calculation that is relevant to the
            // ruler's location.
            var deltaStrength = plan.Fleet.CalculateRelevantStrength( location: location );

            float moralDesire; 
                // If the opponent's projected strength totals zero, the win-prediction mapping is
                // skipped and the base desire is set to 1.
                if( plan.OpponentFleet.ProjectedStrength.Total == 0f ){
                moralDesire = 1f;
            } else {
                moralDesire = ExtraMath.LinearMapClamp( CombatPrediction.CalcPWCDelta( plan.Fleet.ProjectedStrength, plan.Fleet.ProjectedStrength + deltaStrength, 
                                                                                       plan.OpponentFleet.ProjectedStrength ), 
                                                        0f, 0.2f, 1f, 0.5f, 1f, 2f );
            }
            // Mutual approval between our leader and the ruler raises the desire. The value is
            // mapped over the range -2 to 2 onto 0 to 2.
            moralDesire *= ExtraMath.LinearMapClamp( RelationshipsDom.AdjSumMutualApprovals( plan.Fleet.FleetLeader, character ), -2f, 2f, 0f, 2f );
            // The direction is reversed here: the more the ruler approves of the enemy leader, the
            // lower the factor, from 2 down to 0.
            moralDesire *= ExtraMath.LinearMapClamp( RelationshipsDom.GetApprovalTowards( character, plan.OpponentFleet.FleetLeader ), -1f, 1f, 2f, 0f );

            // Kinship with our leader can double the desire. Kinship with the enemy leader, on the
            // next line, can halve it.
            moralDesire *= ExtraMath.LinearMapClamp( KinshipDom.CalculateAdjKinshipFactor( plan.Fleet.FleetLeader, character), 0f, 0.85f, 1f, 2f );
            moralDesire *= ExtraMath.LinearMapClamp( KinshipDom.CalculateKinshipFactor( character, plan.OpponentFleet.FleetLeader), 0f, 0.85f, 1f, 0.5f );
            // The two hierarchy bonuses stack. A house that is a direct master member and whose
            // ruler is also the leader's master gets ×3.
            if( plan.Fleet.IsDirectMasterMember( character.House ) ){ moralDesire *= 2f; }
            if( CoreDom.Traversal.IsMaster( character, plan.Fleet.FleetLeader ) ){ moralDesire *= 1.5f; }

            // The net moral strength is the moral value of agreeing to support minus the value of
            // refusing. A positive balance makes a join more plausible, and it is mapped from -2…2
            // onto 0…2.
            float joinMoralStrength = MoralStrength.GetValue( MoralityDom.GetOutcomes( this.CombatDom.RevisedCombatBuildup.JoinRequest
                                                                                                        .JoinCombatMoralActFactory
                                                                                                        .GetMoralActsIfSupport( character, plan, true, true ) ) );
            joinMoralStrength -= MoralStrength.GetValue( MoralityDom.GetOutcomes( this.CombatDom.RevisedCombatBuildup.JoinRequest
                                                                                                    .JoinCombatMoralActFactory
                                                                                                    .GetMoralActsIfRefuse( character, plan ) ) );
            moralDesire *= ExtraMath.LinearMapClamp( joinMoralStrength, -2f, 2f, 0f, 2f );

            utilityList.Add( moralDesire );
        }

        private void AddRetreatAction( CombatPlanForSide plan, IList<House> addableHouseList, PooledList<BuildupAction> actionList, PooledList<float> utilityList ){
            // Retreat is considered only when the buildup allows it for this plan.
            if( this.CombatDom.RevisedCombatBuildup.CanRetreat( plan ) ){
                // Integer division applies here. With 7 opposing houses the limit is 7/3 = 2, so
                // retreat is allowed with 0 or 1 addable houses. With 5 or fewer opposing houses,
                // only an empty addable list qualifies.
                if( addableHouseList.Count == 0 || addableHouseList.Count < plan.OpponentFleet.MemberHouseList.Count/3 ){
                    // Our fleet will likely be destroyed if we retreat; only a heir is pretty safe
                    // For defenders, symetrically only captured scenarios for now
                    if( plan.Fleet.FleetLeadingHouse.IsRuling() ){ // Serves as "this.FleeingState.DestinationSelectionAlgorithm.IsAvailable"
                        actionList.Add( BuildupAction.Get( BuildupActionType.Retreat, null, 0 ) );

                        // Retreat is scored as the mirror of finishing. The win probability is
                        // mapped with breakpoints 0, 0.33 and 1 onto values 4, 1 and 0, so low
                        // odds make retreat attractive.
                        float desire = ExtraMath.LinearMapClamp( CombatPrediction.EstimateProbWinCombat( plan.Fleet.ProjectedStrength, plan.OpponentFleet.ProjectedStrength ),
                                                                 0f, 0.33f, 1f, 4f, 1f, 0f );
                        // Defenders are half as inclined to retreat as attackers.
                        desire *= plan.IsAttacker ? 1f : 0.5f;
                        // The trait factors are swapped compared with finishing: Cowardly raises
                        // retreat by 1/0.85 and Brave lowers it to 0.85.
                        desire *= plan.Fleet.FleetLeader.Get<CharacterTraits>().Is<Cowardly>() ? 1f + (0.15f / 0.85f) : 
                                      plan.Fleet.FleetLeader.Get<CharacterTraits>().Is<Brave>() ? 0.85f : 1f;
                        utilityList.Add( desire );
                    }
                }
            }
        }
    }
}

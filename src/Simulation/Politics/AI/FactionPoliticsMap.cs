/*
 * Keeps a faction's AI stance toward the other factions its leader knows, sorting them into
 * attack, ignore, befriend and partner buckets. The cache is marked dirty on start and at every
 * pre-tick. The first query after that rebuilds it through RegenerateCache. A rebuild resets its
 * context in ResetCache, scores nearby factions, then ranks known factions by behaviour score and
 * fills the buckets by their share of the total system count, using ratios from
 * CalculateBucketRatios. Friend-foe scores are stored alongside for callers but play no part in
 * bucketing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

using MilitaryDom = Telmetra.StarDynasties.Engine.Simulation.Military.MilitaryDom;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI
{
    [AttachOnEnable( typeof( Faction ) )]
    [DetachOnDisable( true )]
    internal class FactionPoliticsMap : FactionComponent, IPreTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        /// <summary>
        /// Default shares of the total system count for each bucket, summing to 1.0. Ranked
        /// factions fill attack first, then ignore, befriend and partner.
        /// </summary>
        private const float ToAttackFraction = 0.1f;
        private const float ToIgnoreFraction = 0.3f;
        private const float ToBefriendFraction = 0.4f;

        private const float ToPartnerFraction = 0.2f;

        /// <summary>
        /// Per-rebuild copies of the fractions. They equal the defaults unless this is a master
        /// faction, in which case CalculateBucketRatios scales them.
        /// </summary>
        private float ToAttackFractionActual;
        private float ToIgnoreFractionActual;
        private float ToBefriendFractionActual;
        private float ToPartnerFractionActual;

        /// <summary>
        /// Set by OnStart and by every PreTickEvent, and cleared only at the end of
        /// RegenerateCache; every public query checks it first.
        /// </summary>
        private bool IsDirty;

        /// <summary>
        /// Bucket lists, replaced with new instances on each rebuild rather than cleared.
        /// </summary>
        private List<Faction> ToAttackFactionList;
        private List<Faction> ToIgnoreFactionList;
        private List<Faction> ToBefriendFactionList;
        private List<Faction> ToPartnerFactionList;

        /// <summary>
        /// Friend-foe scores keyed by faction. A faction not scored in the last rebuild reads as 0
        /// through GetFriendFoeScore.
        /// </summary>
        private Dictionary<Faction, float> FriendFoeScores;

        private KinshipDom Kinship;
        private VisibilityDom Visibility;
        private RelationshipsDom RelationshipsDom;
        private MilitaryDom Military;
        private WarDom WarsDom;
        private PoliticsDom PoliticsDom;

        /// <summary>
        /// Snapshot of leader, combat map, proximity, own strength and known factions, taken in
        /// ResetCache so one rebuild works from a single view.
        /// </summary>
        private Character CurrentLeader;

        private CombatMap CombatMap;
        private FactionPoliticalProximity FactionPoliticalProximity;
        private float FactionStrength;

        /// <summary>
        /// Every faction known to the current leader except this one. Its count decides which
        /// branch RegenerateCache takes.
        /// </summary>
        private List<Faction> FactionList;

        private ILog Log = LogManager.GetLogger( typeof( FactionPoliticsMap ) );

        public override void OnAttach ()
        {
            this.Visibility = this.Game.Domains.Get<VisibilityDom>();
            this.Kinship = this.Game.Domains.Get<KinshipDom>();
            this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
            this.Military = this.Game.Domains.Get<MilitaryDom>();
            this.WarsDom = this.Game.Domains.Get<WarDom>();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
        }

        public override void OnStart ()
        {
            this.IsDirty = true;
        }

        /// <summary>
        /// Only marks the cache stale, so the rebuild cost is paid only when a query arrives.
        /// </summary>
        public void PreTickEvent ()
        {
            this.IsDirty = true;
        }

        /// <summary>
        /// Rebuilds a stale cache before the membership test; the other three Should* queries
        /// follow the same pattern.
        /// </summary>
        public bool ShouldAttack ( Faction faction )
        {
            if ( this.IsDirty )
                this.RegenerateCache();

            return this.ToAttackFactionList.Contains( faction );
        }

        public bool ShouldIgnore ( Faction faction )
        {
            if ( this.IsDirty )
                this.RegenerateCache();

            return this.ToIgnoreFactionList.Contains( faction );
        }

        public bool ShouldBefriend ( Faction faction )
        {
            if ( this.IsDirty )
                this.RegenerateCache();

            return this.ToBefriendFactionList.Contains( faction );
        }

        public bool ShouldPartner ( Faction faction )
        {
            if ( this.IsDirty )
                this.RegenerateCache();

            return this.ToPartnerFactionList.Contains( faction );
        }

        /// <summary>
        /// Maps the bucket to a fixed weight, checking attack, ignore, befriend and partner in that
        /// order. A faction in no bucket, such as one the leader does not know, gives 0.
        /// </summary>
        public float GetHeuristic ( Faction faction )
        {
            if ( this.ShouldAttack( faction ) )
                return -1f;
            if ( this.ShouldIgnore( faction ) )
                return -0.35f;
            if ( this.ShouldBefriend( faction ) )
                return 0.35f;
            if ( this.ShouldPartner( faction ) )
                return 1f;
            return 0f;
        }

        /// <summary>
        /// TryGetValue leaves ffScore at 0 when the faction has no entry.
        /// </summary>
        public float GetFriendFoeScore ( Faction faction )
        {
            if ( this.IsDirty )
                this.RegenerateCache();

            float ffScore;
            this.FriendFoeScores.TryGetValue( faction, out ffScore );

            return ffScore;
        }

        /// <summary>
        /// Built lazily. When run, it rebuilds a stale cache and lists enabled known factions
        /// ordered by heuristic weight, then by behaviour score.
        /// </summary>
        public DebugGetData Visualize ()
        {
            return new DebugGetData( "AI: Political Stances", DebugVisibility.Internal, () =>
            {
                if ( this.IsDirty )
                    this.RegenerateCache();

                var returnVal = LazyText.Get();

                foreach ( var faction in FactionList.Where( f => f.IsEnabled ).OrderBy( f => this.GetHeuristic( f ) ).ThenBy( f => this.CalculateBehaviourScore( f ) ) )
                    returnVal.Append( Environment.NewLine, faction, ",      FF: " + this.GetFriendFoeScore( faction ).ToString( "n2" ) + ",      BS: " + this.CalculateBehaviourScore( faction ).ToString( "n2" ) + ",       H: " + this.GetHeuristic( faction ).ToString() );

                return returnVal;
            } );
        }

        /// <summary>
        /// With exactly one known faction, only the nearby ranking is used: its lowest entry is
        /// attacked if negative and its highest partnered if positive. With several known factions,
        /// all are ranked and assigned by system share. With none, every bucket stays empty.
        /// </summary>
        private void RegenerateCache ()
        {
            this.ResetCache();

            // Nearby factions are scored first. ffScores holds their behaviour scores, parallel to
            // vassalFactions, for sorting.
            var vassalFactions = this.Faction.Get<FactionPoliticalProximity>().NearbyFactions.ToList();
            var ffScores = new List<float>();

            foreach ( var vFact in vassalFactions )
            {
                this.FriendFoeScores[vFact] = this.CalculateFriendFoeScore( vFact );
                ffScores.Add( this.CalculateBehaviourScore( vFact ) );
            }

            // The code treats sortedList as ascending: index 0 is the most hostile entry and the
            // last is the friendliest.
            var sortedList = vassalFactions.GetSortedBy( ffScores );

            // An extreme counts only if its sign agrees: a lowest score of -0.4 yields an enemy,
            // while a lowest score of 0.2 yields none.
            Faction enemyFaction = sortedList.Count > 0 && sortedList[0].Item2 < 0f ? sortedList[0].Item1 : null;
            Faction allyFaction = sortedList.Count > 0 && sortedList[sortedList.Count - 1].Item2 > 0f ? sortedList[sortedList.Count - 1].Item1 : null;

            if ( FactionList.Count == 1 )
            {
                if ( enemyFaction != null )
                    this.ToAttackFactionList.Add( enemyFaction );
                if ( allyFaction != null )
                    this.ToPartnerFactionList.Add( allyFaction );
            }
            else if ( FactionList.Count > 1 )
            {
                var allScores = new List<float>();

                // Systems of all known factions are summed to give the denominator of the bucket
                // thresholds.
                var systemCount = 0;
                foreach ( var faction in FactionList )
                {
                    systemCount += faction.SystemList.Count();
                    // Nearby factions reuse their earlier behaviour score; the others are scored
                    // now, so every known faction gets both scores.
                    var fromVassal = sortedList.FirstOrDefault( s => s.Item1 == faction );
                    if ( fromVassal == null )
                    {
                        this.FriendFoeScores[faction] = this.CalculateFriendFoeScore( faction );
                        allScores.Add( this.CalculateBehaviourScore( faction ) );
                    }
                    else
                        allScores.Add( fromVassal.Item2 );
                }

                sortedList = FactionList.GetSortedBy( allScores );

                // The nearby enemy is moved to the front and the nearby ally to the back. The
                // enemy therefore lands in attack, and the ally is placed after every other
                // faction.
                if ( enemyFaction != null )
                {
                    var index = sortedList.FindIndex( t => t.Item1 == enemyFaction );
                    if ( index > 0 )
                        sortedList.MoveToFirst( index );
                }

                if ( allyFaction != null )
                {
                    var index = sortedList.FindIndex( t => t.Item1 == allyFaction );
                    if ( index != sortedList.Count - 1 )
                        sortedList.MoveToLast( index );
                }

                this.CalculateBucketRatios();

                var totalSystemsCounted = 0f;

                for ( var i = 0; i < sortedList.Count; i++ )
                {
                    // The threshold is the midpoint of this faction's slice of all systems. With
                    // 20 systems and default fractions, factions of 2, 4, 6 and 8 systems give
                    // 0.05 (attack), 0.2 (ignore), 0.45 (befriend) and 0.8, which is not below the
                    // 0.8 cumulative limit and so goes to partner.
                    var expectedThreshold = ( totalSystemsCounted + sortedList[i].Item1.SystemList.Count() * 0.5f ) / systemCount;

                    // The first ranked faction always goes to attack, even when its midpoint
                    // exceeds the attack fraction.
                    if ( this.ToAttackFactionList.Count == 0 || expectedThreshold < this.ToAttackFractionActual )
                        this.ToAttackFactionList.Add( sortedList[i].Item1 );
                    else if ( expectedThreshold < this.ToAttackFractionActual + this.ToIgnoreFractionActual )
                        this.ToIgnoreFactionList.Add( sortedList[i].Item1 );
                    else if ( expectedThreshold < this.ToAttackFractionActual + this.ToIgnoreFractionActual + this.ToBefriendFractionActual )
                        this.ToBefriendFactionList.Add( sortedList[i].Item1 );
                    else
                        this.ToPartnerFactionList.Add( sortedList[i].Item1 );

                    totalSystemsCounted += sortedList[i].Item1.SystemList.Count();
                }

                // Attack targets that are not nearby move to ignore, unless they share this league
                // and one of the two is its master. RemoveAt followed by i-- keeps the loop on the
                // element that shifted into slot i.
                for ( int i = 0; i < this.ToAttackFactionList.Count; i++ )
                {
                    Faction currentFaction = this.ToAttackFactionList[i];
                    if ( currentFaction.League != this.Faction.League ||
                         ( !currentFaction.IsMasterFaction() && !this.Faction.IsMasterFaction() ) )
                    {
                        if ( !this.FactionPoliticalProximity.IsNearbyTo(currentFaction) )
                        {
                            this.ToIgnoreFactionList.Add( currentFaction );
                            this.ToAttackFactionList.RemoveAt( i );
                            i--;
                        }
                    }
                }

                // Same rule for partners: a partner that is not nearby falls back to befriend.
                for ( int i = 0; i < this.ToPartnerFactionList.Count; i++ )
                {
                    Faction currentFaction = this.ToPartnerFactionList[i];
                    if ( currentFaction.League != this.Faction.League ||
                         ( !currentFaction.IsMasterFaction() && !this.Faction.IsMasterFaction() ) )
                    {
                        if ( !this.FactionPoliticalProximity.IsNearbyTo(currentFaction) )
                        {
                            this.ToBefriendFactionList.Add( currentFaction );
                            this.ToPartnerFactionList.RemoveAt( i );
                            i--;
                        }
                    }
                }
            }

            this.IsDirty = false;
        }

        /// <summary>
        /// Allocates fresh containers and captures the context used for the whole rebuild.
        /// </summary>
        private void ResetCache ()
        {
            this.ToAttackFactionList = new List<Faction>();
            this.ToIgnoreFactionList = new List<Faction>();
            this.ToBefriendFactionList = new List<Faction>();
            this.ToPartnerFactionList = new List<Faction>();
            this.FriendFoeScores = new Dictionary<Faction, float>();

            this.CurrentLeader = this.Faction.GetCurrentLeader();

            // A master faction reads combat through its league's map; any other faction reads its
            // own.
            this.CombatMap = this.Faction.IsMasterFaction() ? (CombatMap)this.Faction.League.Get<LeagueCombatMap>() : this.Faction.Get<FactionCombatMap>();

            this.FactionPoliticalProximity = this.Faction.Get<FactionPoliticalProximity>();

            // Computed once here and reused by every behaviour score in this rebuild.
            this.FactionStrength = StateAnalysis.CalcStrength( this.Military, this.Faction, true );

            this.FactionList = this.Visibility.GetFactionsKnownBy( this.CurrentLeader ).Where( f => f != this.Faction ).ToList();
        }

        /// <summary>
        /// Non-master factions keep the defaults. For a master faction, the first three shrink by 1
        /// - leagueSize/knownCount * 0.5, and partner takes the remainder: 3 league factions among
        /// 12 known gives 0.875, so 0.0875, 0.2625 and 0.35, leaving 0.3.
        /// </summary>
        private void CalculateBucketRatios ()
        {
            this.ToAttackFractionActual = ToAttackFraction;
            this.ToIgnoreFractionActual = ToIgnoreFraction;
            this.ToBefriendFractionActual = ToBefriendFraction;
            this.ToPartnerFractionActual = ToPartnerFraction;

            if ( this.Faction.IsMasterFaction() )
            {
                var encompassingLeagueQuotient = 1f - this.Faction.League.FactionList.Count() / (float)this.FactionList.Count * 0.5f;

                this.ToAttackFractionActual *= encompassingLeagueQuotient;
                this.ToIgnoreFractionActual *= encompassingLeagueQuotient;
                this.ToBefriendFractionActual *= encompassingLeagueQuotient;
                this.ToPartnerFractionActual = 1 - this.ToAttackFractionActual - this.ToIgnoreFractionActual - this.ToBefriendFractionActual;
            }
        }

        /// <summary>
        /// Higher means friendlier. War adds -2, being master of the target's league adds 1, and
        /// the target being this league's master adds 0.5; approval and kinship are doubled.
        /// </summary>
        private float CalculateFriendFoeScore ( Faction targetFaction )
        {
            var targetLeader = targetFaction.GetCurrentLeader();

            float atWar = this.WarsDom.AreAtWar( this.Faction, targetFaction ) ? -2f : 0f;
            float inLeague = targetFaction.League == this.Faction.League && this.Faction.IsMasterFaction() ? 1f : 0f;
            float inLeagueWithMaster = targetFaction.League == this.Faction.League && targetFaction.IsMasterFaction() ? 0.5f : 0f;

            // OpponentPWC of the least favourable attack from the target subtracts, and PWC of the
            // most favourable attack on it adds.
            float toBeAttackedForReturn = (-1f) * this.CombatMap.GetLeastFavourableAttackFrom( targetFaction ).OpponentPWC;
            float mustWantMoreCombat = 1f * this.CombatMap.GetMostFavourableAttackOn( targetFaction ).PWC;

            float approval = this.RelationshipsDom.AdjSumMutualApprovals( this.CurrentLeader, targetLeader ) * 2f;
            float kinshipFactor = this.Kinship.CalculateAdjKinshipFactor( this.CurrentLeader, targetLeader ) * 2f;

            // Strength of the target leader's punishable crimes against this leader; when this
            // faction is master of the shared league, it is added a second time.
            float targetGrievanceFromThis = this.GetSumGrievanceStrength( targetLeader, this.CurrentLeader );
            float currentGrievanceFromTargetInLeague = inLeague > 0 ? targetGrievanceFromThis : 0f;

            // Sigmoid, then *2 - 1, turns a 0..1 result into -1..1, so a Sigmoid of 0.5 gives 0.
            return ( atWar + inLeague + inLeagueWithMaster + toBeAttackedForReturn + mustWantMoreCombat + approval + kinshipFactor + targetGrievanceFromThis + currentGrievanceFromTargetInLeague ).Sigmoid() * 2f - 1f;
        }

        /// <summary>
        /// Sums the Strength of punishable debts whose TicksToExpiry exceeds ten years of ticks.
        /// </summary>
        private float GetSumGrievanceStrength ( Character criminal, Character punisher )
        {
            float val = 0;
            using ( PooledList<SocialDebt> socialDebts = Game.Domains.Get<MoralityDom>().GetCrimesThatCanBePunished( criminal, punisher ) )
            {
                for ( int i = 0; i < socialDebts.Count; i++ )
                {
                    if ( socialDebts[i].TicksToExpiry > TimeDom.YearsToTicks(10f) ) //Don't want these minor crimes to have such an impact.
                        val += socialDebts[i].Strength;
                }
            }

            return val;
        }

        /// <summary>
        /// Lower values rank first and fill the attack bucket. The score is an unclamped sum, and
        /// its combat terms have the opposite sign to the friend-foe score: a larger OpponentPWC
        /// raises it and a larger PWC lowers it.
        /// </summary>
        private float CalculateBehaviourScore ( Faction targetFaction )
        {
            var targetLeader = targetFaction.GetCurrentLeader();
            float approval = this.RelationshipsDom.AdjSumMutualApprovals( this.CurrentLeader, targetLeader ) * 0.5f;
            float kinshipFactor = this.Kinship.CalculateAdjKinshipFactor( this.CurrentLeader, targetLeader ) * 1f;

            float atWar = this.WarsDom.AreAtWar( this.Faction, targetFaction ) ? -1f : 0f;
            // Each combat term counts only when its attack is Valid; otherwise it is 0.
            float toBeAttackedForReturn = this.CombatMap.GetLeastFavourableAttackFrom( targetFaction ).Valid ? (+1f) * this.CombatMap.GetLeastFavourableAttackFrom( targetFaction ).OpponentPWC : 0f;
            float mustWantMoreCombat = this.CombatMap.GetMostFavourableAttackOn( targetFaction ).Valid ? (-1f) * this.CombatMap.GetMostFavourableAttackOn( targetFaction ).PWC : 0f;

            var combinedMilStrength = StateAnalysis.CalcStrength( this.Military, targetFaction, true ) + this.FactionStrength;

            // Being stronger lowers the score: own 30 against 10 gives (30/40 - 0.5) * -2 = -0.5.
            // Equal strength gives 0, and zero combined strength skips the division.
            float favourStrength = combinedMilStrength == 0f ? 0f : ( this.FactionStrength / combinedMilStrength - 0.5f ) * ( -2f );

            float targetGrievanceFromThis = this.GetSumGrievanceStrength( targetLeader, this.CurrentLeader ) * 0.25f;
            float currentGrievanceFromTarget = this.GetSumGrievanceStrength( this.CurrentLeader, targetLeader ) * 0.25f;
            float currentConcernForTargetOpinion = this.PoliticsDom.PoliticalBase.GetMedianApprovalFromBaseOf( targetLeader, this.CurrentLeader ) * 0.25f;
            float currentConcernForPublicOpinion = this.PoliticsDom.PoliticalBase.GetMedianApprovalFromBaseOf( this.CurrentLeader, targetLeader ) * 0.25f;

            bool inLeagueMasterHasTarget = targetFaction.League == this.Faction.League && targetFaction.IsMasterFaction();
            bool inLeagueMasterHasCurrent = targetFaction.League == this.Faction.League && this.Faction.IsMasterFaction();

            // If the target is this league's master, its opinion weighs four times. Otherwise, if
            // this faction is master of the target's league, the combat terms halve, the target's
            // grievance doubles and public opinion weighs four times.
            if ( inLeagueMasterHasTarget )
            {
                currentConcernForTargetOpinion *= 4f;
            }
            else if ( inLeagueMasterHasCurrent )
            {
                toBeAttackedForReturn *= 0.5f;
                mustWantMoreCombat *= 0.5f;
                targetGrievanceFromThis *= 2f;
                currentConcernForPublicOpinion *= 4f;
            }

            return atWar + toBeAttackedForReturn + mustWantMoreCombat + favourStrength + approval + kinshipFactor + targetGrievanceFromThis + currentGrievanceFromTarget + currentConcernForTargetOpinion + currentConcernForPublicOpinion;
        }
    }
}

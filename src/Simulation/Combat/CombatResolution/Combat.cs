/*
 * Runs one pooled combat between an attacking and a defending fleet described by a CombatPlan. Get
 * fills a pooled instance and resets its state, Do plays up to three rounds through NextRound and
 * decides the winner, and OnRelease returns the instance to the pool. When the player's house is
 * in either fleet, Do and NextRound raise RoundStarting and CombatFinished and wait in
 * Game.BlockUntil on private flags. Those flags are set only by the public StartCombat,
 * StartNextRound and FinishCombat methods. Per-side effect and tactic-use lists gather statistics
 * across all rounds until the instance is released.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
    using System;
    using System.Collections.Generic;
    using Telmetra.StarDynasties.Engine.Data.Entities;
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
    using Telmetra.StarDynasties.Engine.Simulation.Military;
    using Telmetra.StarDynasties.Engine.Views;

    public class Combat : DisposablePooledObject
    {
        /// <summary>
        /// Starting strengths are copied from the plan here, before any round runs, so Do can later
        /// set ending strengths from the same ProjectedStrength values for comparison. Every player
        /// flag is cleared so that a reused pooled instance waits again instead of carrying a true
        /// flag from its previous combat.
        /// </summary>
        internal static Combat Get(CombatPlan plan)
        {
            var combat = Get<Combat>(() => new Combat(), 128);
            combat.Plan = plan;
            combat.AttackerFleet = FleetView.Get(plan.AttackingPlan, null);
            combat.DefenderFleet = FleetView.Get(plan.DefendingPlan, null);
            combat.AttackerStartingFleetStrength = plan.AttackingFleet.ProjectedStrength;
            combat.DefenderStartingFleetStrength = plan.DefendingFleet.ProjectedStrength;
            combat.IsPlayerInvolved = plan.AttackingFleet.IsMember(plan.Game.PlayerHouse) ||
                                      plan.DefendingFleet.IsMember(plan.Game.PlayerHouse);
            combat.IsPlayerReadyForCombat = false;
            combat.IsPlayerReadyForNextRound = false;
            combat.IsPlayerFinishedWithCombat = false;
            combat.LastRoundResult = CombatRoundResult.Inconclusive;
            combat.Result = CombatResultType.NotYetConcluded;
            combat.InjuryDeathStep.Reset();
            return combat;
        }

        /// <summary>
        /// Holds every round played in this combat. Its count gives the next round number in
        /// NextRound, and the rounds are disposed only when the combat is released.
        /// </summary>
        private List<CombatRound> _RoundList = new List<CombatRound>();

        public CombatRound CurrentRound { get; private set; }
        public FleetView AttackerFleet { get; private set; }
        public FleetView DefenderFleet { get; private set; }
        public FleetStrength AttackerStartingFleetStrength { get; private set; }
        public FleetStrength DefenderStartingFleetStrength { get; private set; }
        public FleetStrength AttackerEndingFleetStrength { get; private set; }
        public FleetStrength DefenderEndingFleetStrength { get; private set; }

        // These are to record stats.
        private List<ITacticEffect> _AttackerEffectList = new List<ITacticEffect>();
        private List<ITacticEffect> _DefenderEffectList = new List<ITacticEffect>();
        /// <summary>
        /// These read-only wrappers are created once in the constructor. They stay valid across
        /// pool reuse because OnRelease clears the backing lists rather than replacing them.
        /// </summary>
        public IList<ITacticEffect> AttackerEffectList { get; private set; }
        public IList<ITacticEffect> DefenderEffectList { get; private set; }

        /// <summary>
        /// One entry is added per use of a tactic, so duplicates are intended: GetNumTimesUsed
        /// counts the repeated entries.
        /// </summary>
        List<Tactic> AttackerTacticsUsedList = new List<Tactic>();
        List<Tactic> DefenderTacticsUsedList = new List<Tactic>();

        private Combat()
        {
            this.AttackerEffectList = this._AttackerEffectList.AsReadOnly();
            this.DefenderEffectList = this._DefenderEffectList.AsReadOnly();
            // The injury and death step is bound to this instance for its whole pooled life and is
            // only reset, in Get and in StartCombat.
            this.InjuryDeathStep = new CombatInjuryDeathStep(this);
        }
        #region PoolableObject Implementation

        /// <summary>
        /// Disposes the rounds and both fleet views that Get created, and clears the stat lists. It
        /// sets both events to null so that a reused instance does not call handlers that belonged
        /// to an earlier combat.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();
            this._RoundList.DisposeContentsAndClear();
            this._AttackerEffectList.Clear();
            this._DefenderEffectList.Clear();
            this.AttackerTacticsUsedList.Clear();
            this.DefenderTacticsUsedList.Clear();
            this.CurrentRound = null;
            this.AttackerFleet.Dispose();
            this.AttackerFleet = null;
            this.DefenderFleet.Dispose();
            this.DefenderFleet = null;
            this.Plan = null;
            this.RoundStarting = null;
            this.CombatFinished = null;

        }

        #endregion

        /// <summary>
        /// Releases the wait at the start of Do, which happens only when Do is called with
        /// playerHooked set and the player is involved.
        /// </summary>
        public void StartCombat()
        {
            this.IsPlayerReadyForCombat = true;
            this.InjuryDeathStep.Reset();
        }

        public void StartNextRound()
        {
            this.IsPlayerReadyForNextRound = true;
        }

        public void FinishCombat()
        {
            this.IsPlayerFinishedWithCombat = true;
        }

        internal void AddEffectList(CombatPlanForSide planForSide, Tactic tactic)
        {
            if (planForSide.IsAttacker)
            {
                this._AttackerEffectList.AddFromList(tactic.EffectList);
            }
            else
            {
                this._DefenderEffectList.AddFromList(tactic.EffectList);
            }
        }

        /// <summary>
        /// The index refers to the chosen side's effect list and must lie inside it, otherwise
        /// List.RemoveAt throws ArgumentOutOfRangeException.
        /// </summary>
        internal void RemoveEffect(bool isAttacker, int index)
        {
            if (isAttacker)
            {
                this._AttackerEffectList.RemoveAt(index);
            }
            else
            {
                this._DefenderEffectList.RemoveAt(index);
            }
        }

        internal CombatPlan Plan { get; private set; }
        internal bool IsPlayerInvolved { get; private set; }
        private bool IsPlayerReadyForCombat;
        private bool IsPlayerReadyForNextRound;
        private bool IsPlayerFinishedWithCombat;
        internal CombatRoundResult LastRoundResult { get; private set; }
        internal CombatResultType Result { get; private set; }

        /// <summary>
        /// Returns true only when the attacker wins. The playerHooked argument controls only the
        /// first wait; the waits for each round and at the finish depend on whether handlers are
        /// attached.
        /// </summary>
        internal bool Do(bool playerHooked)
        {
            if (playerHooked && this.IsPlayerInvolved)
            {
                this.Game.BlockUntil(ref this.IsPlayerReadyForCombat, "Player is ready for combat");
            }

            // At most three rounds are played. Any result other than Inconclusive stops further
            // rounds, so a retreat in the first round ends the combat.
            this.LastRoundResult = this.NextRound();
            if (this.LastRoundResult == CombatRoundResult.Inconclusive)
            {
                this.LastRoundResult = this.NextRound();
            }

            if (this.LastRoundResult == CombatRoundResult.Inconclusive)
            {
                this.LastRoundResult = this.NextRound();
            }

            if (this.LastRoundResult == CombatRoundResult.AttackerRetreats)
            {
                this.Result = CombatResultType.DefenderWins;
            }
            else if (this.LastRoundResult == CombatRoundResult.DefenderRetreats)
            {
                this.Result = CombatResultType.AttackerWins;
            }
            else
            {
                // Any other outcome is settled on projected strength, and a tie goes to the
                // defender because the comparison is strict. For example, with strengths 10 and 10
                // the result is DefenderWins.
                if (this.Plan.AttackingFleet.ProjectedStrength > this.Plan.DefendingFleet.ProjectedStrength)
                {
                    this.Result = CombatResultType.AttackerWins;
                }
                else
                {
                    this.Result = CombatResultType.DefenderWins;
                }
            }
            this.AttackerEndingFleetStrength = this.Plan.AttackingFleet.ProjectedStrength;
            this.DefenderEndingFleetStrength = this.Plan.DefendingFleet.ProjectedStrength;

            if (this.IsPlayerInvolved && this.CombatFinished != null)
            {
                // The handler receives true when the attacker won. The combat then blocks until
                // FinishCombat is called.
                this.CombatFinished(this.Result == CombatResultType.AttackerWins);
                this.Game.BlockUntil(ref this.IsPlayerFinishedWithCombat, "Player is finished with combat");
            }

            return this.Result == CombatResultType.AttackerWins;
        }

        public event Action<CombatRound> RoundStarting;
        public event Action<bool> CombatFinished;

        internal StarSystem Location
        {
            get { return this.Plan.CombatContext.StarSystem; }
        }

        public bool IsPlayerAttacker
        {
            get { return HouseExtensions.IsPlayerHouse(this.Plan.AttackingFleet.FleetLeadingHouse); }
        }

        public HouseView AttackingHouseView
        {
            get { return this.Game.ViewManager.GetView<HouseView>(this.Plan.AttackingFleet.FleetLeadingHouse); }
        }

        public HouseView DefendingHouseView
        {
            get { return this.Game.ViewManager.GetView<HouseView>(this.Plan.DefendingFleet.FleetLeadingHouse); }
        }

        public StarSystemView LocationView
        {
            get { return this.Game.ViewManager.GetView<StarSystemView>(this.Location); }
        }

        public CharacterView AttackingCommanderView
        {
            get { return this.Game.ViewManager.GetView<CharacterView>(this.Plan.AttackingFleet.Commander); }
        }

        public CharacterView DefendingCommanderView
        {
            get { return this.Game.ViewManager.GetView<CharacterView>(this.Plan.DefendingFleet.Commander); }
        }

        internal Game Game
        {
            get { return this.Plan.Game; }
        }

        /// <summary>
        /// Scans the side's usage list linearly and counts entries equal to the tactic. A tactic
        /// that was never used gives 0.
        /// </summary>
        internal int GetNumTimesUsed(bool isAttacker, Tactic tactic)
        {
            var timesUsed = 0;
            var list = isAttacker ? this.AttackerTacticsUsedList : this.DefenderTacticsUsedList;
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i] == tactic)
                {
                    timesUsed++;
                }
            }
            return timesUsed;
        }

        internal void TrackUsed(bool isAttacker, Tactic tactic)
        {
            if (isAttacker)
            {
                AttackerTacticsUsedList.Add(tactic);
            }
            else
            {
                DefenderTacticsUsedList.Add(tactic);
            }
        }

        private readonly CombatInjuryDeathStep InjuryDeathStep;

        /// <summary>
        /// Clears the next-round flag before raising RoundStarting, so the wait blocks until
        /// StartNextRound is called for this particular round. CurrentRound is non-null only while
        /// a round runs. The injury and death step processes each round right after it finishes.
        /// </summary>
        private CombatRoundResult NextRound()
        {
            // Round numbers start at 1. The third call, with two rounds already in the list,
            // creates round 3.
            this.CurrentRound = CombatRound.Get(this, this._RoundList.Count + 1);
            this._RoundList.Add(this.CurrentRound);

            this.IsPlayerReadyForNextRound = false;
            if (this.IsPlayerInvolved && this.RoundStarting != null)
            {
                this.RoundStarting(this.CurrentRound);
                this.Game.BlockUntil(ref this.IsPlayerReadyForNextRound, "Player is ready for next round");
            }
            this.CurrentRound.Do();

            var roundResult = this.CurrentRound.Result;

            this.InjuryDeathStep.Do(this.CurrentRound);

            this.CurrentRound = null;
            return roundResult;
        }
    }
}

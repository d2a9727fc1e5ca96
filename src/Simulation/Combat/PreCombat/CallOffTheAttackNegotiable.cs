/*
 * Negotiable request built from a side's combat plan at a star system, with the opponent fleet
 * leader and the plan's own fleet leader as the two parties. Instances come from a pool through
 * Get, which fills in the plan, the system and the opponent. Initialize resolves the domains, and
 * OnRelease clears every reference before the instance is reused. Acceptance and refusal are
 * forwarded to CombatDom.CallOffTheAttack. AppendRefuseFactors prices a refusal as the outcome of
 * fighting: combat participation is weighted by squared win chances, and ownership, safety, rank
 * and status factors are weighted by defenderProbWinCombat after the system is moved to the
 * opponent's faction in the masked view.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.PreCombat
{
    using System.Collections.Generic;
    using Engine.Persistence;
    using Simulation.Combat.CombatResolution;
    using Simulation.Combat.Logic;
    using Simulation.Combat.Negotiation;
    using Simulation.Core;
    using Simulation.EconomySys.Negotiation;
    using Simulation.Negotiation;
    using Simulation.Negotiation.Utility;
    using Simulation.Politics;
    using Simulation.Politics.Negotiation;
    using Simulation.Politics.Negotiation.Negotiables;
    using Simulation.Politics.Wars;
    using Simulation.SocialStatus;
    using Text;

    /// <summary>
    /// Callofftheattacknegotiable.
    /// </summary>
    internal class CallOffTheAttackNegotiable : Negotiable
    {
        /// <summary>
        /// Coredom.
        /// </summary>
        private CoreDom CoreDom;

        /// <summary>
        /// Combatdom.
        /// </summary>
        private CombatDom CombatDom;

        /// <summary>
        /// Politicsdom.
        /// </summary>
        private PoliticsDom PoliticsDom;
        /// <summary>
        /// Like the other domain fields, resolved in Initialize and cleared in OnRelease; it
        /// carries no PersistableField attribute.
        /// </summary>
        private Simulation.SocialStatus.SocialStatusDom SocialStatusDom;
        private Engine.SocialRank.SocialRankDom SocialRankDom;

        /// <summary>
        /// Defenderplan.
        /// </summary>
        private CombatPlanForSide DefenderPlan;

        /// <summary>
        /// Starsystem.
        /// </summary>
        [PersistableField]
        private StarSystem StarSystem;

        /// <summary>
        /// Opponent.
        /// </summary>
        [PersistableField]
        private Character Opponent;

        /// <summary>
        /// Gets the.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="defenderPlan">The defender plan.</param>
        /// <returns>The result of the operation.</returns>
        public static CallOffTheAttackNegotiable Get(Game game, CombatPlanForSide defenderPlan)
        {
            // The lambda supplies new instances to the pool; it is needed because the constructor
            // is private.
            CallOffTheAttackNegotiable negotiable = Memory.DisposablePooledObject.Get<CallOffTheAttackNegotiable>(() => new CallOffTheAttackNegotiable());
            negotiable.InitializeNegotiable(game, "Combat.CallOffTheAttackNegotiable", defenderPlan.OpponentFleet.FleetLeader, defenderPlan.Fleet.FleetLeader, NegotiableType.Request);
            // DefenderPlan carries no PersistableField attribute, while StarSystem and Opponent
            // do.
            negotiable.DefenderPlan = defenderPlan;
            negotiable.StarSystem = defenderPlan.CombatContext.StarSystem;
            // Opponent is the same character as the first party above; Equals, GetHashCode and the
            // text fields all read it from here.
            negotiable.Opponent = defenderPlan.OpponentFleet.FleetLeader;
            return negotiable;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallOffTheAttackNegotiable"/> class.
        /// </summary>
        private CallOffTheAttackNegotiable()
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="game">The game.</param>
        public override void Initialize(Game game)
        {
            base.Initialize(game);
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.CombatDom = this.Game.Domains.Get<CombatDom>();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
            this.SocialRankDom = this.Game.Domains.Get<Engine.SocialRank.SocialRankDom>();
        }

        /// <summary>
        /// Releases called by dispose.
        /// </summary>
        protected override void OnRelease()
        {
            // Every reference is cleared so a pooled instance holds no game objects, and Get and
            // Initialize must set them all again before reuse.
            base.OnRelease();
            this.CoreDom = null;
            this.CombatDom = null;
            this.PoliticsDom = null;
            this.SocialStatusDom = null;
            this.SocialRankDom = null;
            this.DefenderPlan = null;
            this.StarSystem = null;
            this.Opponent = null;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // On top of whatever base.Equals compares, two requests match only if they name the
            // same star system and the same opponent.
            if (base.Equals(obj))
            {
                CallOffTheAttackNegotiable negotiable = obj as CallOffTheAttackNegotiable;
                return negotiable.StarSystem == this.StarSystem && negotiable.Opponent == this.Opponent;
            }

            return false;
        }

        /// <summary>
        /// Gets this instance's hash code.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public override int GetHashCode()
        {
            // The hash mixes in the same two fields that Equals compares and skips any that are
            // null. Each step multiplies by 23 and adds, so base 5 and system hash 7 give 5 × 23 +
            // 7 = 122.
            int hashCode = base.GetHashCode();

            if (this.StarSystem != null)
            {
                hashCode = (hashCode * 23) + this.StarSystem.GetHashCode();
            }
            if (this.Opponent != null)
            {
                hashCode = (hashCode * 23) + this.Opponent.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// Populates this instance's text generation dictionary.
        /// </summary>
        /// <param name="textDictionary">The text dictionary.</param>
        protected override void PopulateTextGenerationDictionary(Dictionary<string, object> textDictionary)
        {
            base.PopulateTextGenerationDictionary(textDictionary);
            textDictionary["StarSystem"] = this.StarSystem;
            textDictionary["Opponent"] = this.Opponent;
        }

        /// <summary>
        /// Determines whether this instance is compatible ext.
        /// </summary>
        /// <param name="other">The provided other.</param>
        /// <returns>The result of the comparison.</returns>
        public override bool IsCompatibleExt(Negotiable other)
        {
            // Cannot be combined with a money gift or a depose negotiable, and a null other is
            // never compatible.
            return other != null
                && !(other is GiveMoneyNegotiable)
                && !(other is DeposeRulerOrLeaderNegotiable);
        }

        /// <summary>
        /// Extends this instance's request decision update.
        /// </summary>
        /// <param name="update">The provided update.</param>
        public override void ExtendRequestDecisionUpdate(EventUpdate update)
        {
            update.UpdateName = "Combat.CallOffTheAttackRequestUpdate";
            update.SetParameter("StarSystem", this.StarSystem);
            // The update's TargetCharacter parameter holds the opponent, not this negotiable's
            // TargetCharacter.
            update.SetParameter("TargetCharacter", this.Opponent);
        }

        /// <summary>
        /// Accepteds the.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Accepted(GiveContext context)
        {
            this.CombatDom.CallOffTheAttack.RequestAccepted();
        }

        /// <summary>
        /// Refuseds this instance.
        /// </summary>
        public override void Refused()
        {
            this.CombatDom.CallOffTheAttack.RequestRefused();
        }

        /// <summary>
        /// Appends the refuse factors.
        /// </summary>
        /// <param name="factorList">The factor list.</param>
        /// <param name="character">The character.</param>
        protected override void AppendRefuseFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // The estimate takes the opponent fleet's projected strength as its first argument,
            // and every weight below is derived from it; the examples use 0.3.
            float defenderProbWinCombat = CombatPrediction.EstimateProbWinCombat(this.DefenderPlan.OpponentFleet.ProjectedStrength, this.DefenderPlan.Fleet.ProjectedStrength);
            if (character == this.TargetCharacter)
            {
                // For the target, when the estimate is nonzero, participation in the opponent's
                // plan is weighted by (1 - p)². With p = 0.3 the weight is 0.49.
                if (defenderProbWinCombat != 0)
                {
                    var attackerProbWinCombatFactor = (1 - defenderProbWinCombat) * (1 - defenderProbWinCombat);
                    this.CombatDom.CombatParticipationUtilityFactor.AddTo(factorList, this.DefenderPlan.OpponentPlan, attackerProbWinCombatFactor);
                }
            }
            else if (defenderProbWinCombat != 1)
            {
                // Any other character, when p is not 1, weights participation in the defender plan
                // by p², so p = 0.3 gives 0.09.
                var defenderProbWinCombatFactor = defenderProbWinCombat * defenderProbWinCombat;
                this.CombatDom.CombatParticipationUtilityFactor.AddTo(factorList, this.DefenderPlan, defenderProbWinCombatFactor);
            }

            // With p = 0 the system cannot change hands, so no ownership, safety or status factors
            // are added.
            if (defenderProbWinCombat != 0)
            {
                var starSystemFaction = CharacterExtensions.GetFaction(this.Opponent);

                // The system moves to the opponent's faction in the masked view before the factors
                // are added, so masked-view factors such as home-system safety see it under that
                // faction.
                this.CoreDom.MaskedEdgeChanges.ChangeFactionOfStarSystem(this.StarSystem, starSystemFaction);

                // Rank and master-relationship terms apply only to the target, and only while it
                // is the current ruler of this system.
                if (character == this.TargetCharacter && StarSystemExtensions.GetCurrentRuler(this.StarSystem) == this.TargetCharacter)
                {             
                    this.SocialRankDom.RankUtilityFactor.AddTo(factorList, defenderProbWinCombat);
                    this.PoliticsDom.MasterRelationshipUtilityFactor.AddTo(
                        factorList,
                        defenderProbWinCombat);
                }

                // Home-system safety uses p as its multiplier, so the shared factor instance keeps
                // this weight until its next AddTo.
                this.CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(
                    factorList,
                    defenderProbWinCombat);

                this.PoliticsDom.SystemOwnershipUtility.AddTo(
                    factorList,
                    this.StarSystem,
                    Simulation.Politics.Negotiation.SystemOwnershipUtility.TextType.GainLoss,
                    starSystemFaction,
                    defenderProbWinCombat);

                this.PoliticsDom.DomainTerritoryUtility.AddTo(factorList, this.StarSystem, true, defenderProbWinCombat);
                this.PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, defenderProbWinCombat);

                // The target is scored on losing the system and the actor on gaining it, while any
                // other character gets neither status event.
                if (character == this.TargetCharacter)
                {
                    this.SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.SystemLostStatusEvent", defenderProbWinCombat);
                }
                else if (character == this.Actor)
                {
                    this.SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.SystemGainedStatusEvent", defenderProbWinCombat);
                }
            }
        }
    }
}

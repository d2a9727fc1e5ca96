namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Negotiation
{
    using System.Collections.Generic;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
    using Telmetra.StarDynasties.Engine.Simulation.Military;
    using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
    using Text;

    /// <summary>
    /// Combatmilitarylossutilityfactor.
    /// </summary>
    internal class CombatMilitaryLossUtilityFactor : UtilityFactor
    {
        /// <summary>
        /// Utility is only 50% of a fleets military value. (Fighters and Titans have no utility).
        /// </summary>
        private const float HouseMilitaryMultiplier = .5f;

        /// <summary>
        /// Combatdom.
        /// </summary>
        private readonly CombatDom CombatDom;

        /// <summary>
        /// Militarydom.
        /// </summary>
        private readonly MilitaryDom MilitaryDom;

        /// <summary>
        /// Iscombatprediction.
        /// </summary>
        private bool IsCombatPrediction;

        /// <summary>
        /// Plan.
        /// </summary>
        private CombatPlanForSide Plan;

        /// <summary>
        /// Additionalfleetstrength.
        /// </summary>
        private FleetStrength AdditionalFleetStrength;

        /// <summary>
        /// Lossmultiplier.
        /// </summary>
        private float LossMultiplier;

        /// <summary>
        /// Initializes a new instance of the <see cref="CombatMilitaryLossUtilityFactor"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        public CombatMilitaryLossUtilityFactor(Game game)
            : base(game, "Combat Military Loss")
        {
            this.CombatDom = this.Game.Domains.Get<CombatDom>();
            this.MilitaryDom = this.Game.Domains.Get<MilitaryDom>();
        }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>The result of the operation.</returns>
        public override float GetValue(Character character)
        {
            // Losses are measured against the whole house military total, not only against the
            // ships this fleet contributes.
            float militaryValue = this.MilitaryDom.GetStrength(character.House).Total;
            float expectedValue;
            if (this.IsCombatPrediction)
            {
                // In prediction mode only the share this house supplies to the fleet is at risk;
                // the rest of its military is assumed to survive.
                float attackFractionSupplied = this.Plan.Fleet.GetFractionOfMilitarySupplied(character.House);
                float attackerProbWinCombat = CombatPrediction.EstimateProbWinCombat(this.Plan.Fleet.ProjectedStrength + this.AdditionalFleetStrength, this.Plan.OpponentFleet.ProjectedStrength);
                // Example: with value 100, share 0.4 and a win chance of 0.5 (factor 0.25), the
                // expected value is 100 - 40 + 10 = 70, and the loss is (70 - 100) * 0.5 = -15.
                float attackerProbWinCombatFactor = attackerProbWinCombat * attackerProbWinCombat;
                expectedValue = militaryValue - (militaryValue * attackFractionSupplied) + (militaryValue * attackFractionSupplied * attackerProbWinCombatFactor);
            }
            else
            {
                // Outside prediction mode the caller's multiplier sets the surviving fraction
                // directly; for example 0.25 on a value of 100 gives (25 - 100) * 0.5 = -37.5.
                expectedValue = militaryValue * this.LossMultiplier;
            }

            // Always zero or negative while the expected value does not exceed the military value,
            // since it is the halved drop from the current total.
            float militaryLoss = (expectedValue * HouseMilitaryMultiplier) - (militaryValue * HouseMilitaryMultiplier);
            // For the fleet leader the loss expected without the extra strength is subtracted, so
            // only the change caused by AdditionalFleetStrength is counted.
            if (this.IsCombatPrediction && this.Plan.Fleet.FleetLeader == character)
            {
                return militaryLoss - this.GetPreChangeValue(character);
            }

            return militaryLoss;
        }

        /// <summary>
        /// Adds to.
        /// </summary>
        /// <param name="factorList">The factor list.</param>
        /// <param name="plan">The plan.</param>
        /// <param name="additionalFleetStrength">The additional fleet strength.</param>
        public void AddTo(IList<IUtilityFactor> factorList, CombatPlanForSide plan, FleetStrength additionalFleetStrength)
        {
            // One shared instance holds the state of its last AddTo call, so adding it twice to a
            // list leaves both entries using the later arguments.
            this.IsCombatPrediction = true;
            this.Plan = plan;
            this.AdditionalFleetStrength = additionalFleetStrength;
            factorList.Add(this);
        }

        /// <summary>
        /// Adds to.
        /// </summary>
        /// <param name="factorList">The factor list.</param>
        /// <param name="plan">The plan.</param>
        /// <param name="lossMultiplier">The loss multiplier.</param>
        public void AddTo(IList<IUtilityFactor> factorList, CombatPlanForSide plan, float lossMultiplier)
        {
            // Outside prediction mode GetValue never reads AdditionalFleetStrength, and Plan is
            // used only in prediction mode.
            this.IsCombatPrediction = false;
            this.Plan = plan;
            this.LossMultiplier = lossMultiplier;
            factorList.Add(this);
        }

        /// <summary>
        /// Gets the prototypical utility.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>The result of the operation.</returns>
        public float GetPrototypicalUtility(Character character)
        {
            return this.MilitaryDom.GetStrength(character.House).Total * HouseMilitaryMultiplier;
        }

        /// <summary>
        /// Gets the pre change value.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>The result of the operation.</returns>
        private float GetPreChangeValue(Character character)
        {
            // Same formula as prediction mode in GetValue, but without the additional strength,
            // giving the baseline that the fleet leader's value is measured against.
            float militaryValue = this.MilitaryDom.GetStrength(character.House).Total;
            float attackFractionSupplied = this.Plan.Fleet.GetFractionOfMilitarySupplied(character.House);
            float attackerProbWinCombat = CombatPrediction.EstimateProbWinCombat(this.Plan.Fleet.ProjectedStrength, this.Plan.OpponentFleet.ProjectedStrength);
            float attackerProbWinCombatFactor = attackerProbWinCombat * attackerProbWinCombat;
            return ((militaryValue - (militaryValue * attackFractionSupplied) + (militaryValue * attackFractionSupplied * attackerProbWinCombatFactor)) * HouseMilitaryMultiplier) - (militaryValue * HouseMilitaryMultiplier);
        }
    }
}

/*
 * Adds up several probability terms for a house relative to a combat plan and clamps the total to
 * 0..1. Calculate sums a base term chosen by the relationship between the plan's leading house and
 * the house, then terms for fleet size, hosted guests, diplomats and flag effects. Each helper
 * returns only its own share and appends a line to the LazyText when one is given, so a null text
 * yields the number alone. The constants at the end fix each term's size.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    using System;

    using Telmetra.StarDynasties.Engine.DiplomacySys;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;
    using Telmetra.StarDynasties.Engine.Text;

    internal class DiscoveryProbabilityCalculator
    {
        #region Constants and Fields

        private readonly Game Game;

        private readonly CoreDom CoreDom;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Throws on a null game or a missing CoreDom, so every helper can use CoreDom without
        /// checking it.
        /// </summary>
        public DiscoveryProbabilityCalculator(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            this.Game = game;
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            if (this.CoreDom == null)
            {
                throw new InvalidOperationException("Cannot find CoreDom");
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Example: a foreign house with two participant houses, three guests and one qualifying
        /// diplomat gives 0.2 + 0.30 + 0.03 + 0.1 = 0.63. A sum of 1.3 returns 1 and a negative sum
        /// returns 0, while the text lines still show the unclamped terms.
        /// </summary>
        public float Calculate(CombatPlanForSide plan, House house, LazyText text)
        {
            float result = 0;

            result += this.SetBaseProbability(plan, house, text);

            result += this.AddFleetSizePenalty(plan, text);
            result += this.AddHostedGuestsPenalty(house, text);
            result += this.AddDiplomatsPenalty(plan, house, text);
            result += this.AddDynamicModifiers(plan, house, text);

            return Math.Max(0, Math.Min(1, result));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks run in order: same house (0.05), then the two direct master relations (0.1 each),
        /// and only then the fallback (0.2). Indirect vassals therefore get the foreign rate; the
        /// indirect check only picks the label and runs only when text is wanted.
        /// </summary>
        private float SetBaseProbability(CombatPlanForSide plan, House house, LazyText text)
        {
            float result = 0;
            if (plan.Fleet.FleetLeadingHouse == house)
            {
                result += DiscoveryProbabilityCalculator.BaseProbabilityPersonal;
                if (text != null)
                    text.Append(Environment.NewLine + "  ").AppendColorCoded(DiscoveryProbabilityCalculator.BaseProbabilityPersonal * 100, suffix: "%")
                        .Append("<indent=12em>").Append("Base Probability (Personal Military)").Append("</indent>");
            }
            else if (this.CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, house))
            {
                result += DiscoveryProbabilityCalculator.BaseProbabilityVassalOrMaster;
                if (text != null)
                    text.Append(Environment.NewLine + "  ").AppendColorCoded(DiscoveryProbabilityCalculator.BaseProbabilityVassalOrMaster * 100, suffix: "%")
                        .Append("<indent=12em>").Append("Base Probability (Direct Vassal)").Append("</indent>");
            }
            else if (this.CoreDom.Traversal.IsMaster(house, plan.Fleet.FleetLeadingHouse))
            {
                result += DiscoveryProbabilityCalculator.BaseProbabilityVassalOrMaster;
                if (text != null)
                    text.Append(Environment.NewLine + "  ").AppendColorCoded(DiscoveryProbabilityCalculator.BaseProbabilityVassalOrMaster * 100, suffix: "%")
                        .Append("<indent=12em>").Append("Base Probability (Master)").Append("</indent>");
            }
            else
            {
                result += DiscoveryProbabilityCalculator.BaseProbabilityOther;
                if (text != null)
                {
                    if (this.CoreDom.Traversal.IsDirectOrIndirectMaster(plan.Fleet.FleetLeadingHouse, house))
                    {
                        text.Append(Environment.NewLine + "  ").AppendColorCoded(DiscoveryProbabilityCalculator.BaseProbabilityOther * 100, suffix: "%")
                            .Append("<indent=12em>").Append("Base Probability (Indirect Vassal)").Append("</indent>");
                    }
                    else
                    {
                        text.Append(Environment.NewLine + "  ").AppendColorCoded(DiscoveryProbabilityCalculator.BaseProbabilityOther * 100, suffix: "%")
                            .Append("<indent=12em>").Append("Base Probability (Foreign House)").Append("</indent>");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts hosted characters whose House is not this house and adds 0.01 for each; for
        /// example, four such guests add 0.04, and none adds nothing and writes no line.
        /// </summary>
        private float AddHostedGuestsPenalty(House house, LazyText text)
        {
            float result = 0;

            int notOwnCharacterCount = 0;
            HouseCore houseCore = house.Get<HouseCore>();
            for (int i = 0; i < houseCore.HostedCharacterList.Count; i++)
            {
                if (houseCore.HostedCharacterList[i].House != house)
                {
                    notOwnCharacterCount++;
                }
            }

            if (notOwnCharacterCount > 0)
            {
                float fleetSizePenalty = DiscoveryProbabilityCalculator.BaseProbabilityPerGuest * notOwnCharacterCount;
                result += fleetSizePenalty;
                if (text != null)
                {
                    text.Append(Environment.NewLine + "  ").AppendColorCoded(fleetSizePenalty * 100, suffix: "%").Append("<indent=12em>").Append("Hosted Guests").Append("</indent>");
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the participant house count as an index, capped at the last slot: 0 gives 0 and no
        /// line, 1 gives 0.15, 3 gives 0.50, and 7 is capped at index 4, giving 0.75.
        /// </summary>
        private float AddFleetSizePenalty(CombatPlanForSide plan, LazyText text)
        {
            float result = 0;

            float fleetSizePenalty = DiscoveryProbabilityCalculator.FleetSizeProbabilityPenalty[Math.Min(plan.Fleet.ParticipantHouseList.Count, DiscoveryProbabilityCalculator.FleetSizeProbabilityPenalty.Length - 1)];
            if (fleetSizePenalty != 0)
            {
                result += fleetSizePenalty;
                if (text != null)
                {
                    text.Append(Environment.NewLine + "  ").AppendColorCoded(fleetSizePenalty * 100, suffix: "%").Append("<indent=12em>").Append("Fleet Size").Append("</indent>");
                }
            }
            return result;
        }

        /// <summary>
        /// Walks up from the ruling house of the combat's system through each master until
        /// GetMaster returns null. Each house on that chain that is not a member of the opposing
        /// fleet, and that has sent this house an ambassador, adds 0.1; for example, a ruler and
        /// its master that both qualify add 0.2.
        /// </summary>
        private float AddDiplomatsPenalty(CombatPlanForSide plan, House house, LazyText text)
        {
            float result = 0;

            HouseDiplomacy houseDiplomacy = house.Get<HouseDiplomacy>();
            House currentMaster = plan.CombatContext.StarSystem.RulingHouse;
            while (currentMaster != null)
            {
                if (plan.OpponentFleet.IsMember(currentMaster) == false && houseDiplomacy.HasReceivedAmbassadorFrom(currentMaster))
                {
                    result += DiscoveryProbabilityCalculator.DiplomatProbability;
                    if (text != null)
                    {
                        text.Append(Environment.NewLine + "  ").AppendColorCodedSigned(DiscoveryProbabilityCalculator.DiplomatProbability * 100, suffix: "%")
                            .Append("<indent=12em>").Append(currentMaster, " has diplomat here").Append("</indent>");
                    }
                }

                currentMaster = this.CoreDom.Traversal.GetMaster(currentMaster);
            }

            return result;
        }

        /// <summary>
        /// Applies only when the house is ruling. Attacker effects come from the plan's house and
        /// defender effects from the opposing plan's house, and an effect counts only when its
        /// target system's ruling house is this house; GetAmount is divided by 100 before it is
        /// added.
        /// </summary>
        private float AddDynamicModifiers(CombatPlanForSide plan, House house, LazyText text)
        {
            float result = 0;
            if (house.IsRuling())
            {
                using (PooledList<AttackerSurpriseModifierFlagEffect> flagEffectList = plan.House.Get<EntityFlags>().GetAllFlagEffects<AttackerSurpriseModifierFlagEffect>())
                {
                    for (int index = 0; index < flagEffectList.Count; index++)
                    {
                        if (flagEffectList[index].TargetSystem.RulingHouse == house)
                        {
                            if (text != null)
                            {
                                text.Append(Environment.NewLine + "  ").Append(flagEffectList[index].GetDescriptionWithReason());
                            }

                            result += flagEffectList[index].GetAmount() / 100;
                        }
                    }
                }

                using (PooledList<DefenderSurpriseModifierFlagEffect> flagEffectList = plan.OpponentPlan.House.Get<EntityFlags>().GetAllFlagEffects<DefenderSurpriseModifierFlagEffect>())
                {
                    for (int index = 0; index < flagEffectList.Count; index++)
                    {
                        if (flagEffectList[index].TargetSystem.RulingHouse == house)
                        {
                            if (text != null)
                            {
                                // A defender effect the attacker cannot see still changes the
                                // result; only its text line is replaced by a placeholder.
                                if (flagEffectList[index].IsVisibleToAttacker)
                                {
                                    text.Append(Environment.NewLine + "  ").Append(flagEffectList[index].GetDescriptionWithReason());
                                }
                                else
                                {
                                    text.Append(Environment.NewLine + "  ").Append("???");
                                }
                            }

                            result += flagEffectList[index].GetAmount() / 100;
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Base terms by relationship: the fleet's own leading house, a direct master or vassal,
        /// and every other house.
        /// </summary>
        private const float BaseProbabilityPersonal = 0.05f;

        private const float BaseProbabilityVassalOrMaster = 0.1f;

        private const float BaseProbabilityOther = 0.2f;

        private const float BaseProbabilityPerGuest = 0.01f;

        private const float DiplomatProbability = 0.1f;

        private const float InvestigatorProbability = 0.1f;

        /// <summary>
        /// Indexed by participant house count; the last entry covers any larger count.
        /// </summary>
        private static readonly float[] FleetSizeProbabilityPenalty = { 0.0f, 0.15f, 0.30f, 0.50f, 0.75f };

        #endregion
    }
}

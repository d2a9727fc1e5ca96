/*
 * Keeps a faction's persisted VassalLimit current by recalculating it whenever the capital system,
 * the ruling house, the leading house's role scores, the capital's infrastructure level or the
 * leading house's economy changes. The limit is a base of 2 plus integer modifiers from
 * administration and technology scores, home-system infrastructure, gross income, and active
 * SupportAdministrationAssignment tasks. OnAttach must run before OnStart and before the Simple
 * variants, since it resolves the domains they use. OnStart subscribes to the events and does the
 * first calculation. CalculateVassalLimitSimple and CalculateVassalLimitSimpleMasked compute
 * alternative estimates without changing the stored value. The masked variant reads through the
 * core domain's masked traversal.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Components
{
    //Maximal Amount of Vassals
    [AttachOnEnable(typeof(Faction), false)]
    [DetachOnDisable(true)]
    class VassalLimitTracker : FactionComponent,
        IPersistable,
        IEntityEventSubscriber<FactionCapitalChangedEventArgs>, 
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<HouseRoleScoresChangedEventArgs>,
        IEntityEventSubscriber<InfrastructureLevelChangedEventArgs>,
        IEntityEventSubscriber<HouseEconomyTickedEventArgs>
    {
        /// <summary>
        /// Records which house's score and economy events are currently subscribed. The
        /// calculations do not read it and call GetLeadingHouse afresh.
        /// </summary>
        private House LeadingHouse;
        private RolesDom RolesDom;

        /// <summary>
        /// Set only by Recalculate.
        /// </summary>
        [PersistableProperty] public int VassalLimit { get; private set; }

        private static readonly ILog Log = LogManager.GetLogger(typeof(VassalLimitTracker));

        private Core.CoreDom CoreDom;

        /// <summary>
        /// Domains are resolved here, so RolesDom and CoreDom are null until the component is
        /// attached.
        /// </summary>
        public override void OnAttach()
        {
            base.OnAttach();
            RolesDom = Game.Domains.Get<RolesDom>();
            CoreDom = Game.Domains.Get<Core.CoreDom>();
        }


        /// <summary>
        /// Each modifier is truncated to an integer, so roughly 50 administration points or about
        /// 75 technology points add one vassal. For example, an administration score of 120 gives
        /// (int)2.4 = 2.
        /// </summary>
        private const float AdminScoreToModifierMultiplier = 0.02f;
        private const float TechScoreToModifierMultiplier = 0.013333334f;

        /// <summary>
        /// Subscribes to the faction's capital-change event, the capital's ruling-house and
        /// infrastructure events, and the leading house's score and economy events. Then it
        /// computes the first value.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            Faction.Get<FactionCapitalChangedEvent>().SubscribeSafe(this);
            // A faction without a capital gets no system subscriptions here. They are added later
            // by the capital-change handler.
            if (Faction.CapitalSystem != null)
            {
                Faction.CapitalSystem.Get<RulingHouseChangedEvent>().SubscribeSafe(this);
                Faction.CapitalSystem.Get<InfrastructureLevelChangedEvent>().SubscribeSafe(this);
            }
            LeadingHouse = Faction.GetLeadingHouse();
            if (LeadingHouse != null)
            {
                LeadingHouse.Get<HouseAreaScores>().SubscribeSafe(this);
                LeadingHouse.Get<HouseEconomy>().SubscribeSafe(this);
            }
            Recalculate();
        }


        /// <summary>
        /// Moves the system subscriptions from the previous capital to the new one, either of which
        /// may be null. It then recalculates and moves the house subscriptions if the capital
        /// change also changed the leading house.
        /// </summary>
        void IEntityEventSubscriber<FactionCapitalChangedEventArgs>.HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
        {
            if(eventArgs.PrevCapitalSystem != null)
            {
                eventArgs.PrevCapitalSystem.Get<RulingHouseChangedEvent>().UnsubscribeSafe(this);
                eventArgs.PrevCapitalSystem.Get<InfrastructureLevelChangedEvent>().UnsubscribeSafe(this);
            }
            if(eventArgs.NewCapitalSystem != null)
            {
                eventArgs.NewCapitalSystem.Get<RulingHouseChangedEvent>().SubscribeSafe(this);
                eventArgs.NewCapitalSystem.Get<InfrastructureLevelChangedEvent>().SubscribeSafe(this);
            }
            // This runs before the house subscriptions are swapped. That is fine because
            // CalculateVassalLimit looks up the leading house itself.
            Recalculate();

            // Reference comparison: the house subscriptions are only torn down and rebuilt when a
            // different house now leads.
            var newLeadingHouse = Faction.GetLeadingHouse();
            if (newLeadingHouse != LeadingHouse)
            {
                if(LeadingHouse != null)
                {
                    LeadingHouse.Get<HouseAreaScores>().UnsubscribeSafe(this);
                    LeadingHouse.Get<HouseEconomy>().UnsubscribeSafe(this);
                }
                if(newLeadingHouse != null)
                {
                    newLeadingHouse.Get<HouseAreaScores>().SubscribeSafe(this);
                    newLeadingHouse.Get<HouseEconomy>().SubscribeSafe(this);
                }
                LeadingHouse = newLeadingHouse;
            }
        }

        /// <summary>
        /// A new ruling house at the capital may change the leading house, so this does the same
        /// house subscription swap as the capital handler.
        /// </summary>
        void IEntityEventSubscriber<RulingHouseChangedEventArgs>.HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            Recalculate();
            var newLeadingHouse = Faction.GetLeadingHouse();
            if (newLeadingHouse != LeadingHouse)
            {
                if (LeadingHouse != null)
                {
                    LeadingHouse.Get<HouseAreaScores>().UnsubscribeSafe(this);
                    LeadingHouse.Get<HouseEconomy>().UnsubscribeSafe(this);
                }
                if (newLeadingHouse != null)
                {
                    newLeadingHouse.Get<HouseAreaScores>().SubscribeSafe(this);
                    newLeadingHouse.Get<HouseEconomy>().SubscribeSafe(this);
                }
                LeadingHouse = newLeadingHouse;
            }
        }


        /// <summary>
        /// Infrastructure, role-score and economy-tick events each only trigger a recalculation.
        /// </summary>
        void IEntityEventSubscriber<InfrastructureLevelChangedEventArgs>.HandleEvent(Entity entity, InfrastructureLevelChangedEventArgs eventArgs)
        {
            Recalculate();
        }

        void IEntityEventSubscriber<HouseRoleScoresChangedEventArgs>.HandleEvent(Entity entity, HouseRoleScoresChangedEventArgs eventArgs)
        {
            Recalculate();
        }

        void IEntityEventSubscriber<HouseEconomyTickedEventArgs>.HandleEvent(Entity entity, HouseEconomyTickedEventArgs eventArgs)
        {
            Recalculate();
        }

        /// <summary>
        /// Builds the limit step by step. When text is given, it appends one line per contribution
        /// and a final total, which Recalculate uses for debug logging.
        /// </summary>
        public int CalculateVassalLimit(LazyText text = null)
        {
            var house = Faction.GetLeadingHouse();
            // Any missing piece (house, its economy, home system, system economy or role scores)
            // returns 0, not the base of 2.
            if (house == null)
                return 0;

            var houseEcon = house.Get<HouseEconomy>();
            if (houseEcon == null)
                return 0;

            var starSystem = house.HomeSystem;
            if (starSystem == null)
                return 0;

            var starEcon = starSystem.Get<StarEconomy>();
            if (starEcon == null)
                return 0;

            var houseScores = house.Get<HouseAreaScores>();
            if (houseScores == null)
                return 0;

            // Worked example: base 2, admin 120 gives +2, tech 160 gives +2, infrastructure 12
            // gives +2, and income 45 gives +2, for a total of 10 before assignments.
            var vassalLimit = 2;
            if(text != null)
                text.Append(Environment.NewLine + "Base: ").AppendNeutral(vassalLimit);


            // The modifier helpers look up the leading house again and return the raw score
            // through the out parameter for the breakdown text.
            var adminMod = CalculateModifierFromAdministration(out float adminScore);
            vassalLimit += adminMod;
            if(text != null)
                text.Append(Environment.NewLine)
                    .AppendColorCodedSigned(adminMod)
                    .Append(" Administration (Score: ")
                    .AppendNeutral(adminScore)
                    .Append(")");

            var techMod = CalculateModifierFromTechnology(out float technologyScore);
            vassalLimit += techMod;
            if(text != null)
                text.Append(Environment.NewLine)
                    .AppendColorCodedSigned(techMod)
                    .Append(" Technology (Score: ")
                    .AppendNeutral(technologyScore)
                    .Append(")");

            // Integer division: each full 5 infrastructure levels add 1, so level 14 adds 2.
            var infraMod = starEcon.InfrastructureLevel / 5;
            vassalLimit += infraMod;
            if(text != null)
                text.Append(Environment.NewLine)
                    .AppendColorCodedSigned(infraMod)
                    .Append(" ")
                    .Append(starSystem)
                    .Append(" Infrastructure (Level: ")
                    .AppendNeutral(starEcon.InfrastructureLevel)
                    .Append(")");


            // Each 20 of gross income this tick adds 1. The cast truncates towards zero, so an
            // income of -30 gives -1.
            var incomeMod = (int)(houseEcon.GrossIncomeThisTick / 20);
            vassalLimit += incomeMod;
            if (text != null)
                text.Append(Environment.NewLine)
                    .AppendColorCodedSigned(incomeMod)
                    .Append(" Gross Income (")
                    .AppendNeutral(houseEcon.GrossIncomeThisTick, 1)
                    .Append(Cost.MoneyIconElement)
                    .Append(")");
            // Every active SupportAdministrationAssignment adds its own modifier, so several such
            // assignments stack. Other assignment types are ignored.
            var houseAssignment = house.Get<TaskAssignment.HouseAssignment>();
            if(houseAssignment != null)
            {
                for(int i=0;i< houseAssignment.ActiveAssignmentList.Count;i++)
                {
                    var supportAdminAss = houseAssignment.ActiveAssignmentList[i] as SupportAdministrationAssignment;
                    if (supportAdminAss != null)
                    {
                        var effectiveness = supportAdminAss.CalculateEffectiveness(null, "");
                        var approvalMod = supportAdminAss.CalculateModifier(effectiveness);
                        vassalLimit += approvalMod;
                        if (text != null)
                            text.Append(Environment.NewLine)
                                .AppendColorCodedSigned(approvalMod)
                                .Append(" Monitoring Vassals (")
                                .Append(supportAdminAss.Assignee)
                                .Append(" - Effectiveness: ")
                                .AppendNeutral(effectiveness)
                                .Append(")");
                    }

                }
            }


            if(text != null)
            {
                text.Append(Environment.NewLine);
                text.Append(Environment.NewLine + "Total: ").AppendNeutral(vassalLimit);
            }
            return vassalLimit;
        }


        /// <summary>
        /// Returns the truncated administration modifier. Without a leading house or role scores,
        /// the score stays 0 and the modifier is 0.
        /// </summary>
        public int CalculateModifierFromAdministration(out float adminScore)
        {
            adminScore = 0;
            var house = Faction.GetLeadingHouse();
            if(house != null)
            {
                var houseScores = house.Get<HouseAreaScores>();
                if(houseScores != null)
                {
                    adminScore = houseScores.GetRoleScore(HouseRole.Administration, null);
                    return (int)(adminScore * AdminScoreToModifierMultiplier);
                }
            }
            return 0;
        }

        /// <summary>
        /// Same as the administration helper but for the Technology role with its own multiplier.
        /// </summary>
        public int CalculateModifierFromTechnology(out float techScore)
        {
            techScore = 0;
            var house = Faction.GetLeadingHouse();
            if (house != null)
            {
                var houseScores = house.Get<HouseAreaScores>();
                if (houseScores != null)
                {
                    techScore = houseScores.GetRoleScore(HouseRole.Technology, null);
                    return (int)(techScore * TechScoreToModifierMultiplier);
                }
            }
            return 0;
        }

        /// <summary>
        /// Both branches store the same value. The logging branch also builds and logs the
        /// breakdown text and the two role-score breakdowns.
        /// </summary>
        public void Recalculate()
        {
            // Detailed logging is limited to the player's faction, and only when debug logging is
            // enabled.
            if(Log.IsDebugEnabled && Faction.IsPlayerFaction())
            {

                var text = LazyText.Get();
                VassalLimit = CalculateVassalLimit(text);
                Log.Debug("Vassal Limit of Player Faction (" + Faction + ") is " + VassalLimit);
                Log.Debug(text.ToString());
                var house = Faction.GetLeadingHouse();
                if(house != null)
                {
                    var scores = house.Get<HouseAreaScores>();
                    var admScoreText = LazyText.Get();
                    scores.CalculateRoleScore(HouseRole.Administration, null, admScoreText);
                    Log.Debug(admScoreText.ToString());
                    var techScoreText = LazyText.Get();
                    scores.CalculateRoleScore(HouseRole.Technology, null, techScoreText);
                    Log.Debug(techScoreText.ToString());
                }
            }else
                VassalLimit = CalculateVassalLimit(null);
        }

        /// <summary>
        /// Quicker estimate that follows the same steps but uses RolesDom's simple role scores
        /// instead of HouseAreaScores.GetRoleScore. It writes no breakdown and does not update
        /// VassalLimit. Its result can differ from the stored limit.
        /// </summary>
        public int CalculateVassalLimitSimple()
        {
            var house = Faction.GetLeadingHouse();
            if (house == null)
                return 0;

            var houseEcon = house.Get<HouseEconomy>();
            if (houseEcon == null)
                return 0;

            var starSystem = house.HomeSystem;
            if (starSystem == null)
                return 0;

            var starEcon = starSystem.Get<StarEconomy>();
            if (starEcon == null)
                return 0;

            var houseScores = house.Get<HouseAreaScores>();
            if (houseScores == null)
                return 0;

            var vassalLimit = 2;
            vassalLimit += (int)(RolesDom.HouseScoresUtilityFactor.GetSimpleScore(house, HouseRole.Administration) * AdminScoreToModifierMultiplier);

            vassalLimit += (int)(RolesDom.HouseScoresUtilityFactor.GetSimpleScore(house, HouseRole.Technology) * TechScoreToModifierMultiplier);

            vassalLimit += starEcon.InfrastructureLevel / 5;

            vassalLimit += (int)(houseEcon.GrossIncomeThisTick / 20);

            var houseAssignment = house.Get<TaskAssignment.HouseAssignment>();
            if (houseAssignment != null)
            {
                for (int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
                {
                    var supportAdminAss = houseAssignment.ActiveAssignmentList[i] as SupportAdministrationAssignment;
                    if (supportAdminAss != null)
                    {
                        var effectiveness = supportAdminAss.CalculateEffectiveness(null, "");
                        var approvalMod = supportAdminAss.CalculateModifier(effectiveness);
                        vassalLimit += approvalMod;

                    }

                }
            }

            return vassalLimit;
        }



        /// <summary>
        /// Same as the simple estimate but reads the leading house, home system, role scores and
        /// infrastructure level through masked values. Income and assignments are read the same way
        /// as in the unmasked version.
        /// </summary>
        public int CalculateVassalLimitSimpleMasked()
        {
            // Depends on CoreDom from OnAttach.
            var house = CoreDom.MaskedTraversal.GetLeadingHouse(Faction);
            if (house == null)
                return 0;

            var houseEcon = house.Get<HouseEconomy>();
            if (houseEcon == null)
                return 0;

            var starSystem = CoreDom.MaskedTraversal.GetHomeSystem(house);
            if (starSystem == null)
                return 0;

            var starEcon = starSystem.Get<StarEconomy>();
            if (starEcon == null)
                return 0;

            var houseScores = house.Get<HouseAreaScores>();
            if (houseScores == null)
                return 0;

            var vassalLimit = 2;
            vassalLimit += (int)(RolesDom.HouseScoresUtilityFactor.GetSimpleScoreMasked(house, HouseRole.Administration) * AdminScoreToModifierMultiplier);

            vassalLimit += (int)(RolesDom.HouseScoresUtilityFactor.GetSimpleScoreMasked(house, HouseRole.Technology) * TechScoreToModifierMultiplier);

            // Uses the masked infrastructure level in place of the real one, with the same per-5
            // step.
            vassalLimit += starEcon.MaskedInfrastructureLevel.Value / 5;

            vassalLimit += (int)(houseEcon.GrossIncomeThisTick / 20);

            var houseAssignment = house.Get<TaskAssignment.HouseAssignment>();
            if (houseAssignment != null)
            {
                for (int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
                {
                    var supportAdminAss = houseAssignment.ActiveAssignmentList[i] as SupportAdministrationAssignment;
                    if (supportAdminAss != null)
                    {
                        var effectiveness = supportAdminAss.CalculateEffectiveness(null, "");
                        var approvalMod = supportAdminAss.CalculateModifier(effectiveness);
                        vassalLimit += approvalMod;

                    }
                }
            }

            return vassalLimit;
        }


    }
}

/*
 * Estimates what a character could gain by taking nearby star systems, comparing a masked view
 * with the prototypical one. Both paths start from the house's domain and act only when that
 * domain is a Faction or League. Each reads the domain's IProximityChecker list of nearby systems
 * and adds up TakeSystemOpportunityUtility for every nearby system that has a faction. The total
 * is then reduced by the vassal-limit income penalty. GetValue returns the masked total minus the
 * prototypical total, times the multiplier set by AddTo, and debug tracing runs only when the
 * static flag and the logger's debug level are both on.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class ExpansionOpportunityUtility : UtilityFactor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExpansionOpportunityUtility));
        /// <summary>
        /// While this is false, no trace message is built or logged, whatever the logger level.
        /// </summary>
        private static bool IsTraceDebugEnabled = false;

        private readonly CoreDom CoreDom;
        private readonly PoliticsDom PoliticsDom;
        private readonly RolesDom RolesDom;
        /// <summary>
        /// AddTo sets this and adds the instance itself, so the last multiplier given applies to
        /// every list that holds it.
        /// </summary>
        private float Multiplier;

        public ExpansionOpportunityUtility(Game game) : base(game, "Expansion Opportunities")
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        public override float GetValue(Character character)
        {
            // Example: masked 80, prototypical 50 and multiplier 2 give (80 - 50) * 2 = 60.
            return (GetUtilityFromMasked(character) - GetPrototypicalUtility(character)) * Multiplier;
        }

        public void AddTo(IList<IUtilityFactor> factorList, float multiplier = 1f)
        {
            Multiplier = multiplier;
            factorList.Add(this);
        }

        private float GetUtilityFromMasked(Character character)
        {
            float expansionUtility = 0f;
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                Log.Debug("Getting expansion utility (masked) for " + character);
            var house = CoreDom.MaskedTraversal.GetHouse(character);
            if (house != null)
            {
                var domain = CoreDom.MaskedTraversal.GetDomain(house);
                if (domain != null)
                {
                    // Any other kind of domain contributes no expansion value, so the result stays
                    // 0.
                    if (domain is Faction || domain is League)
                    {

                        // If there is no proximity component, the loop is skipped and the penalty
                        // then multiplies 0.
                        var proximity = domain.Get<IProximityChecker>();
                        if (proximity != null)
                        {
                            for (int i = 0; i < proximity.MaskedNearbySystemList.Count; i++)
                            {
                                // Systems with no faction in the masked view are skipped, so only
                                // systems held by some faction are counted.
                                if (CoreDom.MaskedTraversal.GetFaction(
                                        proximity.MaskedNearbySystemList[i]) != null)
                                {
                                    float utility =
                                        PoliticsDom.TakeSystemOpportunityUtility.GetUtilityFromMasked(character,
                                            proximity.MaskedNearbySystemList[i]);
                                    if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                                        Log.Debug("Expansion Utility from " + proximity.MaskedNearbySystemList[i] + ": " +
                                                  utility);
                                    expansionUtility += utility;
                                }
                            }
                        }
                        // Example: a raw total of 50 with an income penalty of 0.2 becomes 50 * (1
                        // - 0.2) = 40. A penalty of exactly 1 zeroes the total, and a larger one
                        // makes it negative.
                        expansionUtility *= 1 - PoliticsDom.VassalLimitUtilityFactor.GetIncomePenaltyMasked(character);
                    }
                }
            }
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                Log.Debug("Expansion Utility (Masked): " + expansionUtility);
            return expansionUtility;
        }

        public float GetPrototypicalUtility(Character character)
        {
            float expansionUtility = 0f;
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                Log.Debug("Getting expansion utility for " + character);
            // Reads the house's actual domain and the checker's NearbySystemList instead of the
            // masked ones. The faction check on each system still goes through MaskedTraversal, as
            // in the masked path.
            var domain = character.House.GetDomain();
            if (domain != null)
            {
                if (domain is Faction || domain is League)
                {
                    var proximity = domain.Get<IProximityChecker>();
                    if (proximity != null)
                    {
                        for (int i = 0; i < proximity.NearbySystemList.Count; i++)
                        {
                            if (CoreDom.MaskedTraversal.GetFaction(proximity.NearbySystemList[i]) != null)
                            {
                                float utility =
                                    PoliticsDom.TakeSystemOpportunityUtility.GetPrototypicalUtility(character,
                                        proximity.NearbySystemList[i]);
                                if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                                    Log.Debug("Expansion Utility from " + proximity.NearbySystemList[i] + ": " +
                                              utility);
                                expansionUtility += utility;
                            }
                        }
                    }
                    // Uses the unmasked income penalty, so the baseline is reduced the same way as
                    // the masked total.
                    expansionUtility *= 1 - PoliticsDom.VassalLimitUtilityFactor.GetIncomePenaltyUnmasked(character);
                }
            }
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                Log.Debug("Expansion Utility: " + expansionUtility);
            return expansionUtility;
        }
    }
}

/*
 * Prices the administrative burden of holding more vassals than a faction's vassal limit, both as
 * an income penalty used by SystemOwnershipUtility and as a utility factor of its own. A faction's
 * vassal count is its systems minus one, plus the league's factions minus one when it is the
 * league's master. The limit comes from the faction's VassalLimitTracker. Each calculation has a
 * masked form read through CoreDom.MaskedTraversal and an unmasked form read from the entities,
 * and GetValue returns the masked value minus the unmasked value, times the multiplier set by
 * AddTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class VassalLimitUtilityFactor : UtilityFactor
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(VassalLimitUtilityFactor));

        private readonly CoreDom CoreDom;
        private readonly RolesDom RolesDom;

        /// <summary>
        /// Written only by AddTo on this shared instance and applied by GetValue.
        /// </summary>
        private float Multiplier;

        /// <summary>
        /// Penalty for each system beyond the ideal number of rulers; each league faction beyond
        /// the ideal number of leaders costs twice as much.
        /// </summary>
        private const float ExtraVassalRulerUtility = -10f;
        private const float ExtraVassalLeaderUtility = -20f;

        #endregion

        #region Constructors

        public VassalLimitUtilityFactor(Game game) : base(game, "Vassal Administrative Burden")
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        #endregion

        #region Methods

        public override float GetValue(Character character)
        {
            return (GetUtilityMasked(character) - GetUtilityUnmasked(character)) * Multiplier;
        }

        public void AddTo(IList<IUtilityFactor> factorList, float multiplier = 1)
        {
            Multiplier = multiplier;

            factorList.Add(this);
        }

        #region Income

        /// <summary>
        /// Example: 6 vassals against a limit of 4 give 6/4 - 1 = 0.5; 8 or more vassals give the
        /// cap of 1, and any count at or under the limit gives 0. With a limit of 0 and at least
        /// one vassal, the float division yields infinity, which Math.Min clamps to 1.
        /// </summary>
        public float GetIncomePenaltyMasked(Character leader)
        {
            Faction faction = CoreDom.MaskedTraversal.GetFaction(leader);
            int numVassals = GetNumVassalsMasked(faction);
            // Because of this early return, a non-master faction with one system or none never
            // reaches the division.
            if (numVassals <= 0) return 0;
            return Math.Min(1, Math.Max(0, numVassals / (float)GetVassalLimitMasked(faction) - 1));
        }

        public float GetIncomePenaltyUnmasked(Character leader)
        {
            Faction faction = leader.GetFaction();
            int numVassals = GetNumVassalsUnmasked(faction);
            if (numVassals <= 0) return 0;
            return Math.Min(1, Math.Max(0, numVassals / (float)GetVassalLimitUnmasked(faction) - 1));
        }

        #endregion

        #region Utility

        /// <summary>
        /// Returns 0 unless the character is the masked current leader of its faction; otherwise
        /// the result is 0 or negative.
        /// </summary>
        private float GetUtilityMasked(Character character)
        {
            float utility = 0;

            Faction faction = CoreDom.MaskedTraversal.GetFaction(character);
            if (CoreDom.MaskedTraversal.GetCurrentLeader(faction) == character)
            {
                int currNumVassals = CoreDom.MaskedTraversal.GetSystems(faction).Count - 1;
                Telmetra.StarDynasties.Engine.Data.Entities.League league = CoreDom.MaskedTraversal.GetLeague(faction);
                // A faction inside a league that it does not master pays only for its own systems
                // beyond the limit: 7 systems with a limit of 4 give (6 - 4) * -10 = -20.
                if (league != null && CoreDom.MaskedTraversal.GetMasterFaction(league) != faction)
                {
                    utility = Math.Max(0, currNumVassals - GetVassalLimitMasked(faction)) * ExtraVassalRulerUtility;
                }
                else
                {
                    // Here the other league factions count as leaders when this faction is the
                    // master. The penalty applies only once systems plus leaders exceed the limit,
                    // and it then charges for systems and leaders beyond an ideal split, not
                    // beyond the limit itself.
                    int currNumLeaders = league != null && CoreDom.MaskedTraversal.GetMasterFaction(league) == faction ? CoreDom.MaskedTraversal.GetFactions(league).Count - 1 : 0;
                    if (currNumVassals + currNumLeaders > GetVassalLimitMasked(faction))
                    {
                        GetIdealNumRulersLeadersMasked(faction, out int numRulers, out int numLeaders);
                        // Example: a master holding 5 systems (4 vassals) in a league of 3
                        // factions (2 leaders) with 8 systems in all, and a limit of 4: since 6 >
                        // 4, MapToIdealRatio(4, 7) gives 2 rulers and 2 leaders, so utility = (4 -
                        // 2) * -10 + 0 = -20.
                        utility = Math.Max(0, currNumVassals - numRulers) * ExtraVassalRulerUtility + Math.Max(0, currNumLeaders - numLeaders) * ExtraVassalLeaderUtility;
                    }
                }
            }

            return utility;
        }

        private float GetUtilityUnmasked(Character character)
        {
            float utility = 0;

            // The true-state counterpart, where IsCurrent, IsLeader, IsVassalFaction and
            // IsMasterFaction replace the masked leader, league and master checks.
            if (character.IsCurrent() && character.IsLeader())
            {
                Faction faction = character.GetFaction();
                int currNumVassals = faction.SystemList.Count - 1;
                if (faction.IsVassalFaction())
                {
                    utility = Math.Max(0, currNumVassals - GetVassalLimitUnmasked(faction)) * ExtraVassalRulerUtility;
                }
                else
                {
                    int currNumLeaders = faction.IsMasterFaction() ? faction.League.FactionList.Count - 1 : 0;
                    if (currNumVassals + currNumLeaders > GetVassalLimitUnmasked(faction))
                    {
                        GetIdealNumRulersLeadersUnmasked(faction, out int numRulers, out int numLeaders);
                        utility = Math.Max(0, currNumVassals - numRulers) * ExtraVassalRulerUtility + Math.Max(0, currNumLeaders - numLeaders) * ExtraVassalLeaderUtility;
                    }
                }
            }

            return utility;
        }

        #endregion

        private int GetAPPenaltyMasked(Faction faction)
        {
            return Math.Max(0, GetNumVassalsMasked(faction) - GetVassalLimitMasked(faction));
        }

        private int GetAPPenaltyUnmasked(Faction faction)
        {
            return Math.Max(0, GetNumVassalsUnmasked(faction) - GetVassalLimitUnmasked(faction));
        }

        private int GetVassalLimitMasked(Faction faction)
        {
            return faction.Get<VassalLimitTracker>().CalculateVassalLimitSimpleMasked();
        }

        private int GetVassalLimitUnmasked(Faction faction)
        {
            return faction.Get<VassalLimitTracker>().CalculateVassalLimitSimple();
        }

        private int GetNumVassalsMasked(Faction faction)
        {
            // Example: 5 systems give 4, and a master of a 3-faction league adds 2, for 6 vassals.
            int numVassals = CoreDom.MaskedTraversal.GetSystems(faction).Count - 1;
            Telmetra.StarDynasties.Engine.Data.Entities.League league = CoreDom.MaskedTraversal.GetLeague(faction);
            if (league != null && CoreDom.MaskedTraversal.GetMasterFaction(league) == faction)
            {
                numVassals += CoreDom.MaskedTraversal.GetFactions(league).Count - 1;
            }
            return numVassals;
        }

        private int GetNumVassalsUnmasked(Faction faction)
        {
            int numVassals = faction.SystemList.Count - 1;
            if (faction.IsMasterFaction())
            {
                numVassals += faction.League.FactionList.Count - 1;
            }
            return numVassals;
        }

        private void GetIdealNumRulersLeadersMasked(Faction faction, out int numRulers, out int numLeaders)
        {
            MapToIdealRatio(GetVassalLimitMasked(faction), GetNumVassalSystemsMasked(faction), out numRulers, out numLeaders);
        }

        private void GetIdealNumRulersLeadersUnmasked(Faction faction, out int numRulers, out int numLeaders)
        {
            MapToIdealRatio(GetVassalLimitUnmasked(faction), GetNumVassalSystemsUnmasked(faction), out numRulers, out numLeaders);
        }

        private int GetNumVassalSystemsMasked(Faction faction)
        {
            // For a league master, counts the systems of every league faction and subtracts one,
            // so league holdings of 5, 2 and 1 give 7; otherwise it counts the faction's own
            // systems minus one.
            Telmetra.StarDynasties.Engine.Data.Entities.League league = CoreDom.MaskedTraversal.GetLeague(faction);
            if (league != null && CoreDom.MaskedTraversal.GetMasterFaction(league) == faction)
            {
                int numSystems = 0;

                IList<Faction> factions = CoreDom.MaskedTraversal.GetFactions(league);
                for (int i = 0; i < factions.Count; i++)
                {
                    numSystems += CoreDom.MaskedTraversal.GetSystems(factions[i]).Count;
                }

                return numSystems - 1;
            }
            else
            {
                return CoreDom.MaskedTraversal.GetSystems(faction).Count - 1;
            }
        }

        private int GetNumVassalSystemsUnmasked(Faction faction)
        {

            if (faction.IsMasterFaction())
            {
                int numSystems = 0;

                for (int i = 0; i < faction.League.FactionList.Count; i++)
                {
                    numSystems += faction.League.FactionList[i].SystemList.Count;
                }

                return numSystems - 1;
            }
            else
            {
                return faction.SystemList.Count - 1;
            }
        }

        /// <summary>
        /// Moves systems from rulers to leaders until numVassals fits maxVassals. Each step either
        /// turns two rulers into one leader, while leaders are below maxVassals / 2, or drops one
        /// ruler. The loop stops once the count fits or rulers reach (maxVassals + 1) / 2.
        /// </summary>
        private void MapToIdealRatio(int maxVassals, int numSystems, out int numRulers, out int numLeaders)
        {
            //start ideal assignment at no vassal limit adjustment (each system under a different faction of a different league)
            int numVassals = numSystems;
            // When numSystems is at or below maxVassals, the loop never runs and every system
            // stays a ruler.
            numRulers = numSystems;
            numLeaders = 0;

            // Trace for maxVassals 4 and numSystems 7: the first step gives 5 rulers and 1 leader,
            // the next gives 3 and 2, then one ruler is dropped to leave 2 and 2 with numVassals
            // 4, which ends the loop.
            while (numVassals > maxVassals && numRulers > (maxVassals + 1) / 2) //note integer division here is intentionally rounding up.  we wish to allow vassalage over self, but only if it is required by below limit
            {
                //this loop will ensure we use the maximal number of leaders permitted (which is half the limit)
                //the max number of rulers will therefore be half the limit (if vassal limit is even) or half the limit plus 0.5
                //if the vassal limit is odd the max number of leaders is also half the limit, rounded down
                //it should be impossible to exceed vassal limit with this assignment
                //therefore the floor number of rulers will be ceil(maxVassals/2), allowing vassalage to self ONLY if the vassal limit is actually exceeded
                if (numLeaders < maxVassals / 2)
                {
                    numLeaders++;
                    numRulers -= 2;
                }
                else
                {
                    numRulers--;
                }
                numVassals--;
            }
        }

        #endregion
    }

}

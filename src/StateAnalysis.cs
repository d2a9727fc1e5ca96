/*
 * Static helpers the AI heuristics use to score relationships, kinship and military power.
 * SumMutualApprovals and the kinship factor work on a pair of characters. The strength methods
 * build on one another: GetMilitaryStrength rates one house, CalcAggStrength spreads the average
 * ruling-house strength over a faction's systems, and CalcPWCfromFactionStrength turns two such
 * strengths into a win probability through CombatDom. The two kinship constants are read from
 * Parameters when the class is first initialised.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Utility;
namespace Telmetra.StarDynasties.Engine {
  //--------------------------------------------------------------------------------

  internal class StateAnalysis {

    //--------------------------------------------------------------------------------
    // Constants.

    private static readonly float KinshipFactor_Denominator = Parameters.GetFloat("AI.KinshipFactor_Denominator");
    private static readonly float KinshipFactor_KinDistanceShift = Parameters.GetFloat("AI.KinshipFactor_KinDistanceShift");

    //--------------------------------------------------------------------------------

    public static float SumMutualApprovals(Character character, Character targetCharacter) {
      // A character paired with itself gets a fixed 2 without any relationship lookup.
      if(character == targetCharacter) { return 2f; }

      var approval = 0f;
      
      // A missing relationship in either direction adds nothing, so the sum covers only the
      // approvals that exist.
      var charToTarget = character.GetRelationship(targetCharacter);
      if(charToTarget != null) {
        approval += charToTarget.GetApproval();
      }

      var targetToChar = targetCharacter.GetRelationship(character);
      if(targetToChar != null) {
        approval += targetToChar.GetApproval();
      }

      return approval;
    }

    //--------------------------------------------------------------------------------

    private static float CalculateKinshipFactor(int kinDistance) {
      // The factor is 1 / Denominator^(distance/2 + shift). With a denominator of 2 and a shift of
      // 0, distance 2 gives 1/2¹ = 0.5 and distance 4 gives 0.25, so the factor halves every two
      // steps.
      return 1f / (float)Math.Pow(KinshipFactor_Denominator, (kinDistance/2.0f) + KinshipFactor_KinDistanceShift);
    }

    //--------------------------------------------------------------------------------

    public static float CalculateKinshipFactor(KinshipDom kinship, Character character, Character targetCharacter, bool useGeneticDistance = false) {
      // The same character returns 1 at once, before any distance is looked up.
      if(character == targetCharacter) { return 1f; }
      if(useGeneticDistance) {
        return CalculateKinshipFactor(kinship.GetGeneticDistanceBetween(character, targetCharacter));
      }
      return CalculateKinshipFactor(kinship.GetKinDistanceBetween(character, targetCharacter));
    }

    //--------------------------------------------------------------------------------

    public static float CalcPWCfromFactionStrength(MilitaryDom military, Faction attackerfaction, Faction defenderFaction, bool useMidStrength) {
      return CombatDom.CalcProbWinContest(CalcStrength(military, attackerfaction, useMidStrength), CalcStrength(military, defenderFaction, useMidStrength));
    }

    //--------------------------------------------------------------------------------

    public static float CalcStrength(MilitaryDom military, Faction faction, bool useMidStrength) {
      // A single faction is passed as a one-element sequence, so it uses the same aggregate
      // formula as a confederation.
      return CalcAggStrength(military, faction.Yield(), useMidStrength);
    }

    //--------------------------------------------------------------------------------

    /// <summary>
    /// A VERY rough formula for calculating the strength of a (confederated) faction.
    /// </summary>
    public static float CalcAggStrength(MilitaryDom military, IEnumerable<Faction> factions, bool useMidStrength) {
      const float growth = 2;
      int totalSystemCount = factions.Sum(f => f.SystemList.Count());
      // Average throws on an empty sequence, so at least one ruling house must exist among the
      // factions.
      float avgLeaderMilStrength = factions.SelectMany(f => f.GetRulingHouses().Select(h => GetMilitaryStrength(military, h, useMidStrength))).Average();
      float totalStrength = 0;
      float currentCount = 0;
      float level = 1;
      float decay = 1;
      bool first = true;
      // System counts are filled in levels of 1, 2, 4, 8 and so on, and each level's decay is
      // multiplied by MilitaryDecayPerHop. For 5 systems and a decay k the levels add avg×1,
      // avg×2k and avg×2k², because only 2 systems are left for the level of 4. With 0 systems the
      // loop runs once and adds 0.
      do { // Sum(b^(x-1) * k^(x-2)) for levels from 1 to ln(t)/ln(b) rounded down
        if(first) {
          first = false;
        } else {
          decay *= MilitaryDom.MilitaryDecayPerHop;
          level *= growth;
        }
        totalStrength += avgLeaderMilStrength * decay * Math.Min(totalSystemCount - currentCount, level);
        currentCount += level;
      } while(currentCount < totalSystemCount);
      return totalStrength;
    }

    //--------------------------------------------------------------------------------

    public static float CalcStrengthByType(MilitaryDom military, House house, bool useMidStrength) {
      if(house.GetHouseType() == HouseType.Leading) { 
        return CalcStrength(military, house.GetFaction(), useMidStrength); 
      } else {
        return GetMilitaryStrength(military, house, useMidStrength);
      }
    }

    //--------------------------------------------------------------------------------

    static float GetMilitaryStrength(MilitaryDom military, House house, bool useMidStrength) {
      if(useMidStrength) {
        // Mid-term strength is half the current strength plus the maximum strength, times the
        // ability bonus. Current 100, maximum 200 and bonus 1.1 give (50 + 200) × 1.1 = 275, while
        // short-term strength gives 100 × 1.1 = 110.
        return ((military.GetStrength(house).Total * 0.5f) + military.GetMaxStrength(house).Total) * military.GetStrengthBonusFromMilAbility(house);
      } else {
        return military.GetStrength(house).Total * military.GetStrengthBonusFromMilAbility(house);
      }
    }

    //--------------------------------------------------------------------------------

  }

  //--------------------------------------------------------------------------------
}

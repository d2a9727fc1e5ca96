/*
 * Scores how worthwhile a character and location are for one assignment. The score adds four
 * terms: a base utility scaled by the assignment's effectiveness percentage, a risk term times
 * RiskMultiplier, a cost term times CostMultiplier, and a small bias for assignments already
 * running. Subclasses supply the base, cost and risk values and the multipliers by overriding the
 * virtual hooks. The base class returns 1 for the base utility and 0 for cost. The base utility is
 * computed once and cached until Reset is called.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
  internal class AssignmentUtility<TAssignment> : IAssignmentUtility where TAssignment : Assignment
  {
    public const float DefaultRiskMultiplier = 1f;
    public const float DefaultCostMultiplier = 1f;
    public const float DefaultInProgressBias = 0.1f;

    [PersistableProperty]
    protected TAssignment Assignment { get; private set; }

    protected virtual float RiskMultiplier => DefaultRiskMultiplier;
    protected virtual float CostMultiplier => DefaultCostMultiplier;
    protected virtual float InProgressBias => DefaultInProgressBias;

    public AssignmentUtility( TAssignment assignment ) {
      Assignment = assignment;
    }

    /// <summary>
    /// Call this whenever the inputs to GetUtilityAtMaxEffectiveness may have changed; otherwise
    /// GetUtility keeps using the stale cached value.
    /// </summary>
    public virtual void Reset() {
      IsCacheValid = false;
    }

    public virtual float GetUtility( Character assignee, AssigneeLocation assigneeLocation ) {
      float utility = 0f;

      if( !IsCacheValid ) {
        CachedUtilityAtMaxEffectiveness = GetUtilityAtMaxEffectiveness();
        IsCacheValid = true;
      }
      // Effectiveness is read as a percentage. With a cached base of 1 and effectiveness 80, this
      // adds 0.8.
      utility += CachedUtilityAtMaxEffectiveness * ( Assignment.CalculateEffectiveness( assignee, assigneeLocation ) / 100f );

      utility += GetRiskUtility( assignee, assigneeLocation ) * RiskMultiplier;

      // A new (inactive) assignment is charged its full cost. A running one is charged only the
      // cost of moving the assignee if the location differs, and it gets InProgressBias. That bias
      // (0.1 by default) keeps an equally scored running assignment ahead of switching.
      if( Assignment.State == TaskAssignment.Assignment.AssignmentState.Inactive ) {
        utility += GetCostUtility( Assignment.GetCost() ) * CostMultiplier;
      } else {
        if( Assignment.AssigneeLocation != assigneeLocation ) {
          utility += GetCostUtility( AssignmentDom.ChangeAssigneeLocationCost ) * CostMultiplier;
        }
        utility += InProgressBias;
      }

      return utility;
    }

    protected virtual float GetUtilityAtMaxEffectiveness() {
      return 1f;
    }

    protected virtual float GetCostUtility( Actions.Cost cost ) {
      return 0f;
    }

    /// <summary>
    /// Risk applies only when the assignee must move to a target system other than the house's home
    /// system; otherwise it is 0.
    /// </summary>
    protected virtual float GetRiskUtility( Character assignee, AssigneeLocation assigneeLocation ) {
      float riskUtility = 0f;

      if( assigneeLocation == AssigneeLocation.Moving ) {
        StarSystem starSystem = Assignment.GetTargetLocation();
        if( starSystem != Assignment.House.HomeSystem ) {
          Character head = Assignment.House.GetCurrentHead();
          Character ruler = starSystem.GetCurrentRuler();
          RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();
          KinshipDom karmaDom = Assignment.Game.Domains.Get<KinshipDom>();
          RolesDom houseRolesDom = Assignment.Game.Domains.Get<RolesDom>();
          MoralityDom moralityDom = Assignment.Game.Domains.Get<MoralityDom>();

          // Vulnerability rises when the assignee is the house heir (+1), with the head's approval
          // and kinship toward the assignee, and with the assignee's best skill value. The sum is
          // then divided by 2.5.
          float vulnerabilityFactor = 0f;

          RulingHouseInheritance heirInheritance = Assignment.House.Get<RulingHouseInheritance>();
          if( heirInheritance is not null && heirInheritance.Heir == assignee ) {
            vulnerabilityFactor += 1f;
          }
          vulnerabilityFactor += ( relationshipsDom.GetAdjApprovalTowards( head, assignee ) + karmaDom.CalculateAdjKinshipFactor( head, assignee ) ).LinearMapClamp( -0.5f, 0f, 2f, 0f, 0.5f, 1f );

          houseRolesDom.GetBestSkillset( assignee, out _, out float skillValue );
          vulnerabilityFactor += skillValue.LinearMapClamp( 0f, 99f, 0f, 0.5f );
          vulnerabilityFactor /= 2.5f;

          float importanceFactor = 0f;
          Faction faction = Assignment.House.GetFaction();
          FactionPoliticsMap factionPoliticsMap = faction.Get<FactionPoliticsMap>();
          // The 4-argument map runs from -1..1 onto 1..0, so a more hostile target faction adds
          // more importance.
          importanceFactor += factionPoliticsMap.GetFriendFoeScore( starSystem.Faction ).LinearMapClamp( -1f, 1f, 1f, 0f );
          if( starSystem.GetLeague() != null ) {
            Faction controllerFaction = starSystem.GetLeague().MasterFaction;
            // The league's master faction is counted only when it is neither the system's own
            // faction nor ours, so no faction is scored twice.
            if( controllerFaction != starSystem.Faction && controllerFaction != faction ) {
              importanceFactor += factionPoliticsMap.GetFriendFoeScore( controllerFaction ).LinearMapClamp( -1f, 1f, 1f, 0f );
            }
          }
          importanceFactor += ( relationshipsDom.GetAdjApprovalTowards( ruler, assignee ) + karmaDom.CalculateAdjKinshipFactor( head, assignee ) ).LinearMapClamp( -1f, 0f, 0.5f, 1f, 0.25f, 0f );

          // The strengths of every crime the target ruler could punish the assignee for are summed
          // into one more importance term.
          using( PooledList<SocialDebt> crimes = moralityDom.GetCrimesThatCanBePunished( assignee, ruler ) ) {
            int crimeTotal = 0;
            for( int i = 0; i < crimes.Count; i++ ) {
              crimeTotal += crimes[i].Strength;
            }
            importanceFactor += ( (float)crimeTotal ).LinearMapClamp( -4f, 0f, 2f, 0f );
          }

          // Vulnerability and importance are multiplied, so the risk is 0 if either is 0.
          // Otherwise it is a negative utility scaled by 0.25.
          riskUtility = -1f * vulnerabilityFactor * importanceFactor * 0.25f;
        }
      }

      return riskUtility;
    }

    /// <summary>
    /// The cache flag and its value belong together: the value is only meaningful while the flag is
    /// true.
    /// </summary>
    private bool IsCacheValid = false;
    private float CachedUtilityAtMaxEffectiveness = 0f;
  }
}

/*
 * Runs a diplomacy assignment in which a house's current head gradually gains approval from one
 * target character. Starting the assignment finds or creates a pooled opinion flag effect on the
 * head and links the two. Stopping it unlinks them. The flag effect's PreTurn ramps approval up
 * over TicksStartToMax ticks while linked and scales it down over TicksEndToZero ticks once
 * unlinked, then removes and disposes itself. A nested utility class scores how worthwhile the
 * assignment is, using approval, rulership, leadership, relative strength and proximity.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Components;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy {
  class ImproveRelationsAssignment : AssignmentOnCharacter {
    /// <summary>
    /// Ticks of linked PreTurn updates before approval reaches the full value computed from current
    /// effectiveness.
    /// </summary>
    const int TicksStartToMax = 3;
    /// <summary>
    /// Ticks after a stop before the flag effect removes and disposes itself.
    /// </summary>
    const int TicksEndToZero = 3;

    [PersistableField]
    ImproveRelationsOpinionFlagEffect FlagEffect;

    public static ImproveRelationsAssignment Get(Game game, ImproveRelationsAssignmentFactory factory, House house, Character targetCharacter) {
      // Instances come from an object pool, so every field must be reset in OnRelease and set
      // again here.
      var assignment = DisposablePooledObject.Get(() => {
        return new ImproveRelationsAssignment();
      });
      assignment.InitializeAssignmentOnCharacter(game, "Diplomacy.ImproveRelationsAssignment", factory, house, targetCharacter);
      return assignment;
    }

    ImproveRelationsAssignment() {
    }

    /// <summary>
    /// Clears the flag-effect link so a pooled instance reused for another target does not keep a
    /// stale effect.
    /// </summary>
    protected override void OnRelease() {
      base.OnRelease();
      FlagEffect = null;
    }

    public override string[] GetPlayerActionHierarchy() {
      var coreTrav = Game.Domains.Get<CoreDom>().Traversal;
      // Targets under the player in the master chain are grouped as internal politics, named after
      // the domain of the player's report that is master of the target; any other target is
      // grouped as external politics under its faction's name.
      if (coreTrav.IsDirectOrIndirectMaster(Game.PlayerCharacter, TargetCharacter)) {
        Entity systemContext = coreTrav.GetReportThatIsMasterOf(Game.PlayerCharacter, TargetCharacter).House.GetDomain();
        var domain = systemContext as House;
        // A House domain is replaced by its home system, so the label uses the system's name.
        if (domain != null) {
          systemContext = domain.HomeSystem;
        }
        return new [] { "Politics - Internal", coreTrav.GetName(systemContext) };
      } else {
        return new [] { "Politics - External", TargetCharacter.GetFaction().GetName() };
      }
    }

    public override string GetPlayerActionCategory(Entity context) {
      if (context is Character) {
        return "Political";
      }
      return base.GetPlayerActionCategory(context);
    }

    protected override IAssignmentUtility GetUtility() {
      return new ImproveRelationsUtility(this);
    }

    public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness) {
      // Shows the single approval figure for one effectiveness, as a whole-number percentage; for
      // example, effectiveness 75 gives 75 × 0.004 = 0.3, shown as +30.
      text.Append("Gradually gain ")
        .AppendColorCodedSigned(ImproveRelationsOpinionFlagEffect.CalculateMaxApproval(atEffectiveness) * 100f)
        .Append(" to ")
        .Append(TargetCharacter)
        .Append("'s opinion of you");
    }

    public override void AppendEffectDescription(LazyText text, TextContext context) {
      // Shows the range over effectiveness 0 to 100, which is 0 to +40.
      text.Append("Gradually gain ")
        .AppendColorCoded(ImproveRelationsOpinionFlagEffect.CalculateMaxApproval(0f) * 100f)
        .Append(" to ")
        .AppendColorCodedSigned(ImproveRelationsOpinionFlagEffect.CalculateMaxApproval(100f) * 100f)
        .Append(" to ")
        .Append(TargetCharacter)
        .Append("'s opinion of you");
    }

    protected override void DoSpecific() {
      base.DoSpecific();
      // The effect sits on the head's OpinionFlagEffectsComponent and measures the target's
      // opinion of that head.
      var ruler = House.GetCurrentHead();
      var opCom = ruler.Get<OpinionFlagEffectsComponent>();
      // Reuses an effect for the same pair that is still decaying from an earlier run, so
      // restarting keeps its leftover approval instead of stacking a second effect.
      for (int i = 0; i < opCom.OpinionFlagEffectList.Count; i++) {
        ImproveRelationsOpinionFlagEffect flagEffect = opCom.OpinionFlagEffectList[i] as ImproveRelationsOpinionFlagEffect;
        if (flagEffect != null && flagEffect.SourceCharacter == TargetCharacter && flagEffect.TargetCharacter == ruler) {
          FlagEffect = flagEffect;
          FlagEffect.OnAssignmentRestart(this);
          break;
        }
      }

      // No matching effect exists yet, so a new one starting at zero approval is added to the
      // head.
      if (FlagEffect == null) {
        FlagEffect = ImproveRelationsOpinionFlagEffect.Get(Game, this);
        House.GetCurrentHead().Get<OpinionFlagEffectsComponent>().AddOpinionFlagEffect(FlagEffect);
      }
    }

    protected override void StopSpecific() {
      base.StopSpecific();
      // Relies on DoSpecific having set FlagEffect. The effect is not removed here; it keeps a
      // reduced approval for a few ticks and then removes itself.
      FlagEffect.OnAssignmentStop();
    }

    class ImproveRelationsUtility : AssignmentUtility<ImproveRelationsAssignment> {
      public ImproveRelationsUtility(ImproveRelationsAssignment assignment) : base(assignment) {
      }

      protected override float GetUtilityAtMaxEffectiveness() {
        // Starts at 1 and is scaled or overridden by the checks below.
        float result = 1.0f;

        var coreDom = Assignment.Game.Domains.Get<CoreDom>();
        var milDom = Assignment.Game.Domains.Get<MilitaryDom>();
        var relDom = Assignment.Game.Domains.Get<RelationshipsDom>();
        var roleDom = Assignment.Game.Domains.Get<RolesDom>();

        // Scaled by the target's adjusted approval of our head through the mapping with points 0→1
        // and 0.5→0.
        result *= relDom.GetAdjApprovalTowards(Assignment.TargetCharacter, Assignment.House.GetCurrentHead()).LinearMapClamp(0.0f, 0.5f, 1.0f, 0.0f);
        if (Assignment.TargetCharacter.IsRuler()) {
          // The leading house weighs rival leaders by relative strength and by the
          // faction-politics heuristic, when a politics map exists. Other rulers get a flat 0.4,
          // plus 0.25 when our house is their master; for example, an approval factor of 1 gives
          // 0.65.
          if (Assignment.House.IsLeading()) {
            if (Assignment.TargetCharacter.IsLeader()) {
              result *= milDom.Heuristics.GetRelativeDomainStrength(Assignment.House, Assignment.TargetCharacter.House).LinearMapClamp(0.2f, 0.5f, 0.8f, 1.0f, 0.75f, 0.5f);
              var politics = Assignment.House.GetFaction().Get<FactionPoliticsMap>();
              if (politics != null) {
                result *= politics.GetHeuristic(Assignment.TargetCharacter.GetFaction()).LinearMapClamp(-1.0f, 1.0f, 0.0f, 1.0f);
              }
            } else {
              result *= 0.4f;
              if (coreDom.Traversal.IsMaster(Assignment.House, Assignment.TargetCharacter.House)) {
                result += 0.25f;
              }
            }
          } else {
            // A non-leading house ignores the approval factor for leaders: 1 if that leader's
            // house is master of ours, otherwise 0.5.
            if (Assignment.TargetCharacter.IsLeader()) {
              if (coreDom.Traversal.IsMaster(Assignment.TargetCharacter.House, Assignment.House)) {
                result = 1f;
              } else {
                result = 0.5f;
              }
            } else {
              var potProx = Assignment.House.HomeSystem.Get<StarProximity>();
              // A ruler who is not a leader is worth nothing unless our home system has a
              // StarProximity and it reports the target's home system as nearby.
              if (potProx == null || !potProx.IsNearbyTo(Assignment.TargetCharacter.House.HomeSystem)) {
                result = 0.0f;
              }
            }
          }
        } else if (roleDom.IsCouncilMember(Assignment.TargetCharacter)) {
          // Council members are worth half, and any other character a quarter.
          result *= 0.5f;
        } else {
          result *= 0.25f;
        }

        return result;
      }
    }


    /// <summary>
    /// Opinion modifier in which SourceCharacter's opinion of TargetCharacter gains MaxApproval.
    /// Its link to an assignment decides whether PreTurn ramps the value up or winds it down.
    /// </summary>
    class ImproveRelationsOpinionFlagEffect : DisposablePooledObject, IPreTurnUpdateableOpinionFlagEffect {
      [PersistableField]
      Game Game;
      [PersistableField, ModifyInNextMajorRelease]
      public Character SourceCharacter;
      [PersistableField, ModifyInNextMajorRelease]
      public Character TargetCharacter;
      [PersistableField]
      ImproveRelationsAssignment Assignment;
      /// <summary>
      /// Tick of the last start, restart or stop; PreTurn measures its ramp and decay from here.
      /// </summary>
      [PersistableField]
      int StartOrEndTick;
      [PersistableField, ModifyInNextMajorRelease]
      float MaxApproval;

      public static ImproveRelationsOpinionFlagEffect Get(Game game, ImproveRelationsAssignment assignment) {
        var flag = DisposablePooledObject.Get(() => {
          return new ImproveRelationsOpinionFlagEffect();
        });
        flag.Game = game;
        flag.SourceCharacter = assignment.TargetCharacter;
        flag.TargetCharacter = assignment.House.GetCurrentHead();
        flag.Assignment = assignment;
        flag.StartOrEndTick = game.Galaxy.CurrentTime.Tick;
        // Starts at zero, so a new effect ramps up from nothing.
        flag.MaxApproval = 0.0f;
        return flag;
      }

      public static float CalculateMaxApproval(float atEffectiveness) {
        // Linear in effectiveness: 100 gives 0.4 and 0 gives 0.
        return atEffectiveness * 0.004f;
      }

      ImproveRelationsOpinionFlagEffect() {
      }

      protected override void OnRelease() {
        base.OnRelease();
        Game = null;
        SourceCharacter = null;
        TargetCharacter = null;
        Assignment = null;
      }

      public bool IsApplicableTo(Character sourceCharacter, Character targetCharacter) {
        // Matches on the source character alone.
        return SourceCharacter == sourceCharacter;
      }

      public float GetApproval(Character sourceCharacter, Character targetCharacter) {
        return MaxApproval;
      }

      public LazyText GetApprovalDescription() {
        return LazyText.Get("Improved Relations");
      }

      public float GetGeneralApproval() {
        // Contributes no general approval, only the per-character value above.
        return 0.0f;
      }

      public LazyText GetDescription() {
        // Approval is shown as a percentage with no decimals.
        return LazyText.Get("<av>" + (MaxApproval * 100).ToString("n0") + "</av> to ", SourceCharacter, "'s opinion of ", TargetCharacter);
      }

      public void Added() {
      }

      public void Removed() {
      }

      public void PreTurn() {
        if (Assignment != null) {
          // Effectiveness is read again every turn, so once fully ramped, MaxApproval follows its
          // current value.
          float newMax = CalculateMaxApproval(Assignment.CalculateEffectiveness());
          int delta = Game.Galaxy.CurrentTime.Tick - StartOrEndTick;
          if (delta >= TicksStartToMax) {
            MaxApproval = newMax;
          } else {
            // The ramp is the fraction of TicksStartToMax elapsed: with newMax 0.2 the ticks give
            // 0.067, 0.133 and then 0.2. Math.Max keeps leftover approval after a restart, where
            // delta 0 would otherwise give zero.
            MaxApproval = Math.Max(MaxApproval, newMax * Math.Min(1.0f, delta / ((float) TicksStartToMax)));
          }
        } else if (Game.Galaxy.CurrentTime.Tick >= StartOrEndTick + TicksEndToZero) {
          // Removal uses the head stored at creation, not the house's current head.
          TargetCharacter.Get<OpinionFlagEffectsComponent>().RemoveOpinionFlagEffect(this);
          Dispose();
        } else {
          int delta = Game.Galaxy.CurrentTime.Tick - StartOrEndTick;
          if (delta > 0 && delta < TicksEndToZero) {
            // Factors 2/3 at delta 1 and 1/2 at delta 2 scale the value down in equal steps: 0.3
            // becomes 0.2, then 0.1, and at delta 3 the effect is removed.
            MaxApproval *= (TicksEndToZero - delta) / ((float) (TicksEndToZero - delta + 1));
          }
        }
      }

      public void OnAssignmentStop() {
        // Restarts the tick count so the decay is measured from this stop.
        StartOrEndTick = Game.Galaxy.CurrentTime.Tick;
        Assignment = null;
      }

      public void OnAssignmentRestart(ImproveRelationsAssignment assignment) {
        // Relinks the effect and restarts the ramp count; DoSpecific calls this when reusing a
        // still-decaying effect.
        StartOrEndTick = Game.Galaxy.CurrentTime.Tick;
        Assignment = assignment;
      }
    }
  }
}

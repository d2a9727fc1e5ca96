/*
 * Caches one character's approval of another and their contact level, recomputing each lazily
 * behind validity flags. Approval sums a persisted decayable part, which AddApproval changes, with
 * two static parts summed from the source character's opinion lists, then clamps the total to the
 * range -1 to 1. GetContactLevel feeds GetApproval, and a changed contact level clears the
 * approval caches so both static sums are rebuilt. PreTickUpdate decays the decayable part and
 * refreshes only the pre-tick static sum. UpdateLastTickValues copies the current contact and
 * approval into the last-tick properties.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine
{
  /// <summary>
  /// Contains data and logic for a relationship between one Character and another, from a given persons perspective
  /// </summary>
  class CharacterRelationship : IPersistable
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(CharacterRelationship));
    private static readonly bool IsTraceLoggingEnabled = false;

    /// <summary>
    /// When false, GetApproval reruns every opinion calculation for both static sums; a contact
    /// change and the Recalculate methods that touch approval clear it.
    /// </summary>
    private bool IsStaticApprovalValid = false;
    private float TriggerUpdatedStaticApproval = 0;
    private float PreTickUpdatedStaticApproval = 0;

    /// <summary>
    /// Guards the clamped total in _Approval; this class clears it whenever one of the total's
    /// inputs changes.
    /// </summary>
    private bool IsApprovalValid = false;
    private float _Approval;

    private bool IsContactValid = false;
    private ContactLevel _ContactLevel;

    /// <summary>
    /// The only approval part marked for persistence; the two static sums are always rebuilt from
    /// the opinion lists.
    /// </summary>
    [PersistableField]
    private float DecayableApproval;

    // How these multiply out for you, and the character that you are in a relationship with.
    private static readonly float[] HappinessEmpathyCurve = new float[Enum.GetValues(typeof(ContactLevel)).Length];

    /// <summary>
    /// Indexed by ContactLevel cast to int. The array is sized from the enum's value count, and any
    /// level not set here stays 0. Example: approval 0.8 at High gives a happiness empathy of 0.8 *
    /// 0.35 = 0.28.
    /// </summary>
    static CharacterRelationship()
    {
      // When the other person is hated, how much is happiness modified
      HappinessEmpathyCurve[(int)ContactLevel.Highest] = 0.5f;
      HappinessEmpathyCurve[(int)ContactLevel.High] = 0.35f;
      HappinessEmpathyCurve[(int)ContactLevel.Medium] = 0.1f;
      HappinessEmpathyCurve[(int)ContactLevel.Low] = 0.025f;
      HappinessEmpathyCurve[(int)ContactLevel.Lowest] = 0;
    }

    [PersistableProperty]
    public Character SourceCharacter { get; private set; }
    [PersistableProperty]
    public Character TargetCharacter { get; private set; }

    internal int GeneticDistance { get; set; }
    internal int KinDistance { get; set; }

    [PersistableProperty]
    public float ApprovalLastTick { get; private set; }
    [PersistableProperty]
    public ContactLevel ContactLevelLastTick { get; private set; }

    // Note that this object only has a valid/relevant relationship after the people have been placed in the world.
    internal CharacterRelationship(Character sourceCharacter, Character targetCharacter)
    {
      SourceCharacter = sourceCharacter;
      TargetCharacter = targetCharacter;
    }

    public override string ToString()
    {
      return "{" + SourceCharacter?.ToString() + "}->{" + TargetCharacter?.ToString() + "} (" + _Approval.ToString("n3") + ", " + IsApprovalValid.ToString() + ")";
    }

    /// <summary>
    /// Gets the approval without requiring a recalculation, even if the value is dirty.  This method is primarily for internal calculations e.g. other relationships that may rely on it.
    /// All game data visible to the player or ai characters should use the GetApproval() method.
    /// </summary>
    /// <returns></returns>
    internal float GetApprovalDirty()
    {
      return _Approval;
    }

    internal float GetApproval()
    {
      // Caching has two levels: a stale total only re-sums and clamps, while stale static approval
      // also reruns the opinion calculations.
      if (!IsApprovalValid)
      {
        if (!IsStaticApprovalValid)
        {
          // Called first so that _Approval's contact level is current before it is passed to the
          // opinions; a change found here clears the flags, which are then set again below.
          GetContactLevel();
          TriggerUpdatedStaticApproval = 0;
          IList<IStaticOpinion> triggerChangedStaticOpinionList = SourceCharacter.RelationshipsDom.TriggerChangedStaticOpinionList;
          for (int i = 0; i < triggerChangedStaticOpinionList.Count; i++)
          {
            TriggerUpdatedStaticApproval += triggerChangedStaticOpinionList[i].CalculateApproval(SourceCharacter, TargetCharacter, _ContactLevel);
          }
          PreTickUpdatedStaticApproval = 0;
          IList<IStaticOpinion> preTickUpdatedStaticOpinionList = SourceCharacter.RelationshipsDom.PreTickUpdatedStaticOpinionList;
          for (int i = 0; i < preTickUpdatedStaticOpinionList.Count; i++)
          {
            PreTickUpdatedStaticApproval += preTickUpdatedStaticOpinionList[i].CalculateApproval(SourceCharacter, TargetCharacter, _ContactLevel);
          }
          IsStaticApprovalValid = true;
        }

        // Example: decayable 0.7 plus trigger 0.4 plus pre-tick 0.2 sums to 1.3 and is clamped to
        // 1; a sum of -1.5 becomes -1.
        _Approval = Math.Max(-1, Math.Min(1, DecayableApproval + TriggerUpdatedStaticApproval + PreTickUpdatedStaticApproval));
        IsApprovalValid = true;
      }

      return _Approval;
    }

    public float GetDecayableApproval()
    {
      return DecayableApproval;
    }

    /// <summary>
    /// Returns the same sum as GetApproval but without the clamp; the GetApproval call first makes
    /// the static parts current.
    /// </summary>
    internal float GetUnclampedApprovalDebug()
    {
      GetApproval();
      return DecayableApproval + TriggerUpdatedStaticApproval + PreTickUpdatedStaticApproval;
    }


    internal ContactLevel GetContactLevel()
    {
      if (!IsContactValid)
      {
        ContactLevel oldContactLevel = _ContactLevel;
        _ContactLevel = SourceCharacter.ContactDom.CalculateContactLevel(SourceCharacter, TargetCharacter);
        // Only a real change invalidates approval, because the static opinions take the contact
        // level as an input.
        if (oldContactLevel != _ContactLevel)
        {
          IsApprovalValid = false;
          IsStaticApprovalValid = false;
        }

        IsContactValid = true;
      }
      return _ContactLevel;
    }

    internal float GetHappinesEmpathy()
    {
      return GetApproval() * HappinessEmpathyCurve[(int)GetContactLevel()];
    }

    internal float GetApprovalEmpathy()
    {
      // Scales approval by the contact level's linear value rather than by the happiness curve
      // above.
      return GetApproval() * GetContactLevel().ToLinear();
    }

    /// <summary>
    /// Runs over a batch. Contact is refreshed first so the opinions see the current level, then
    /// decay is applied to the persisted part and only the pre-tick sum is rebuilt. If the contact
    /// level changed, GetContactLevel has already cleared the static flag, so the next GetApproval
    /// rebuilds both sums anyway.
    /// </summary>
    internal static void PreTickUpdate(RelationshipsDom relationshipsDom, EmotionDom emotion, IEnumerable<CharacterRelationship> relationships)
    {
      IList<IStaticOpinion> opinionCalculationList = relationshipsDom.PreTickUpdatedStaticOpinionList;
      foreach (CharacterRelationship relationship in relationships)
      {
        relationship.GetContactLevel();
        relationship.DecayableApproval = emotion.CalculateApprovalAfterTickDecay(relationship.DecayableApproval, relationship.SourceCharacter);
        relationship.PreTickUpdatedStaticApproval = 0;
        for (int i = 0; i < opinionCalculationList.Count; i++)
        {
          relationship.PreTickUpdatedStaticApproval += opinionCalculationList[i].CalculateApproval(relationship.SourceCharacter, relationship.TargetCharacter, relationship._ContactLevel);
        }
        relationship.IsApprovalValid = false;
      }
    }

    internal void AddApproval(float incrementalIntensity)
    {
      // A NaN would carry through Math.Min and Math.Max into the clamped total.
      Error.Assert(!float.IsNaN(incrementalIntensity), "Trying to increment approval by NaN");
      // Inactive characters don't matter.
      if (SourceCharacter.IsEnabled)
      {
        // Accumulates without bounds; only the total that GetApproval builds is clamped.
        DecayableApproval += incrementalIntensity;
        IsApprovalValid = false;
        if (IsTraceLoggingEnabled)
        {
          Log.Debug("Approval change (" + incrementalIntensity + ") " + ToString());
        }
      }
    }

    internal void RecalculateContact()
    {
      // Only marks contact stale; approval is invalidated later, and only if GetContactLevel finds
      // a different level.
      IsContactValid = false;
    }

    internal void RecalculateApproval()
    {
      IsApprovalValid = false;

      IsStaticApprovalValid = false;
    }

    internal void RecalculateContactAndApproval()
    {
      IsApprovalValid = false;
      IsContactValid = false;

      IsStaticApprovalValid = false;

    }
    public void UpdateLastTickValues()
    {
      // Contact is read first so a changed level invalidates approval before approval is read.
      ContactLevelLastTick = GetContactLevel();
      ApprovalLastTick = GetApproval();
    }
  }
}
